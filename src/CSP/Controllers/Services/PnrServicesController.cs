/*
 * Looks up PNR records and returns them as JSON, or null when the processor finds nothing.
 * GetPnrInfo and GetPnrInfoRealTime differ only in which PnrProcessor method they call.
 */
using CSP.BL;
using System;
using System.Web.Mvc;
using Newtonsoft.Json;

using CSP.Models;

namespace CSP.Controllers.Services
{
    public class PnrServicesController : Controller
    {
        PnrProcessor pnrProc;
        public PnrServicesController()
        {
            pnrProc = new PnrProcessor();
        }

        // GET: PnrServices
        [HttpGet]
        public  string GetPnrInfo( string pnr)
        {
            try
            {
           
                PNR_INFO pnrInfo = pnrProc.GetPnrInfo(pnr);

                if (pnrInfo != null)
                {
                    return  JsonConvert.SerializeObject(pnrInfo) ;
                }
                else
                    return null;
            }
            catch (Exception ex)
            {

                // Errors propagate to the framework unchanged.
                throw;
            }
          
            
        }

        [HttpGet]
        public string GetPnrInfoRealTime(string pnr)
        {
            try
            {

                // Same null handling as GetPnrInfo; only the lookup call differs.
                PNR_INFO pnrInfo = pnrProc.GetPnrInfoRealTime(pnr);

                if (pnrInfo != null)
                {
                    return JsonConvert.SerializeObject(pnrInfo);
                }
                else
                    return null;
            }
            catch (Exception ex)
            {

                throw;
            }


        }
    }
}
