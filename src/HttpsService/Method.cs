/*
 * HTTP verbs for IHttpsCommunicationData.HttpMethod; GET, as value 0, is the default.
 */
namespace Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.Utilities.HttpsService
{
    public enum Method
    {
        GET,
        POST,
    }
}
