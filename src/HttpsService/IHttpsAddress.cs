/*
 * An online address carrying HTTP settings, its address text, and whether that text is standard or
 * TCSB form.
 */
using System;
using Siemens.Automation.OnlineAccess.OnlineInterface;

namespace Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.Utilities.HttpsService
{
    public interface IHttpsAddress : IHttpsCommunicationData, IDisposable, IOamAddress
    {
        string AddressData { get; set; }

        AddressType AddressType { get; set; }
    }
}
