/*
 * Looks up bookings: stored ones from the database, current ones from the reservation system,
 * which are then stored.
 */
using CSP.Data;
using CSP.Models;
using Newtonsoft.Json;
using System;
using System.Configuration;
using System.Net;

namespace CSP.BL
{
    public class PnrProcessor
    {
        DataProcessor DataProc;

        public PnrProcessor()
        {
            DataProc = new DataProcessor();
        }

        internal PNR_INFO GetPnrInfo(string pnr)
        {
            try
            {
                return DataProc.GetPnrInfo(pnr);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                throw;
            }
        }

        /// <summary>
        /// Returns null when the service answers 404 Not Found. Any other failure, including other
        /// HTTP errors, is logged and rethrown.
        /// </summary>
        internal PNR_INFO GetPnrInfoRealTime(string pnr)
        {
            try
            {
                string json;
                using (WebClient client = new WebClient())
                {
                    try
                    {
                        // The escaped booking code is appended directly to the configured URL, so
                        // "AB 12/C" becomes "AB%2012%2FC" and the setting must end just where the
                        // code goes.
                        json = client.DownloadString(ConfigurationManager.AppSettings["PnrServiceUrl"] + Uri.EscapeDataString(pnr));
                    }
                    catch (WebException ex) when ((ex.Response as HttpWebResponse)?.StatusCode == HttpStatusCode.NotFound)
                    {
                        return null;
                    }
                }
                PNR_INFO pnrInfo = JsonConvert.DeserializeObject<PNR_INFO>(json);
                // The record is stamped with the fetch time before it is saved, so the stored copy
                // shows when it was last refreshed.
                pnrInfo.RecordCreatedDateTime = DateTime.Now;
                // The log line pairs the result of AddUpdatePnrInfo with the booking code.
                Logger.Info(DataProc.AddUpdatePnrInfo(pnrInfo) + ": " + pnrInfo.Pnr);
                return pnrInfo;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                throw;
            }
        }
    }
}
