/*
 * Progress data for a transfer; the byte counts are long, so sizes above 2 GB can be represented.
 */
namespace Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.Utilities.HttpsService
{
    #region event definitions

    public interface IHttpsProgressChangedEventArgs
    {
        long BytesTransfered { get; }

        long TotalBytesToTransfered { get; }

        long ProgressPercentage { get; }
    }

    #endregion

}
