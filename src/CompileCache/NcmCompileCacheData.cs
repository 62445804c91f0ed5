/*
 * Holds the compile cache contents as a dictionary from object id to a per-object dictionary of
 * element types. Each element value is either a plain object or a string-keyed dictionary of
 * sub-elements. SerializerDlc names the serializer DLC that is used for this object. Dispose
 * clears the dictionary and sets it to null.
 */
using System;
using System.Collections.Generic;
using Siemens.Automation.ObjectFrame;
using Siemens.Welrator.HwConfiguration.Basics.SystemData;


namespace Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.Utilities.CompileCache
{
    public class NcmCompileCacheData : ISerializableCacheObject, IDisposable
    {
        public Dictionary<ObjectId, Dictionary<NcmCacheElementType, Object>> Cache { get; private set; }

        public NcmCompileCacheData()
        {
            Cache = new Dictionary<ObjectId, Dictionary<NcmCacheElementType, Object>>();
        }

        /// <summary>
        /// dictionarySize sets the initial capacity of the outer dictionary only.
        /// </summary>
        public NcmCompileCacheData(int dictionarySize)
        {
            Cache = new Dictionary<ObjectId, Dictionary<NcmCacheElementType, Object>>(dictionarySize);
        }

        // Implementation of ISerializableCacheObject interface
        #region ISerializableCacheObject

        public String SerializerDlc
        {
            get
            {
                // This text must match the full name of NcmCompileCacheSerializer, which the cache
                // service is expected to resolve from it.
                String serializerDlc = "Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.Utilities.CompileCache." + 
                    "NcmCompileCacheSerializer";
                return serializerDlc;
            }
        }
        #endregion

        #region IDisposable

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(Boolean disposing)
        {
            if (disposing)
            {
                Cache.Clear();
                // After disposal Cache is null, so any later access through the property fails.
                Cache = null;
            }
        }
        #endregion
    }
}
