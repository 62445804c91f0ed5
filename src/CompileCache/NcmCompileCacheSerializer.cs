/*
 * A DLC that the cache service can use as the serializer for compile cache data. It is named by
 * NcmCompileCacheData.SerializerDlc. Instances are obtained through Clone, which builds a new
 * serializer and attaches it to the given working context.
 */
using System;
using Siemens.Automation.Basics;
using Siemens.Welrator.HwConfiguration.Basics.Basics;
using Siemens.Welrator.HwConfiguration.Basics.SystemData;


namespace Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.Utilities.CompileCache
{
    public class NcmCompileCacheSerializer : DlcBase, ICacheObjectSerializer
    {
        /// <summary>
        /// Because the constructor is private, Clone is the only way to create further instances
        /// from outside the class.
        /// </summary>
        private NcmCompileCacheSerializer() 
        {
        }

        // Implement ICacheObjectSerializer interface

        #region ICacheObjectSerializer

        public Object Deserialize(System.IO.Stream stream)
        {
            return null;
        }

        public void Serialize(Object objectToSerialize, System.IO.Stream stream)
        {
        }
        #endregion


        public override IDlc Clone(IWorkingContext workingContext)
        {
            NcmCompileCacheSerializer clonedDlc = new NcmCompileCacheSerializer();
            // Attaching binds the clone to the requesting working context before it is returned.
            clonedDlc.Attach(workingContext);
            return clonedDlc;
        }
    }
}
