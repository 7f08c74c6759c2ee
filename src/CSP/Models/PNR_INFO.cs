/*
 * Maps one booking record keyed by Pnr. It holds the office, status, tickets, payment amount and
 * currency, dates, contact details and services fare.
 */
using System;

namespace CSP.Models
{
    public  class PNR_INFO
    {
        public string Pnr { get; set; }
        public string OfficeId { get; set; }
        public string Status { get; set; }
        public string TicketNumbers { get; set; }
        public string PaymentStatus { get; set; }
        /// <summary>
        /// PaymentAmount and ServicesFare are nullable decimals, so sums must skip nulls or give
        /// them a default.
        /// </summary>
        public Nullable<decimal> PaymentAmount { get; set; }
        public string PaymentCurrency { get; set; }
        /// <summary>
        /// Ticketed and travel dates are strings, so they must be parsed before they can be
        /// compared or sorted as dates.
        /// </summary>
        public string TicketedDateInfo { get; set; }
        public string TravelDateInfo { get; set; }
        public string EMailOnPnr { get; set; }
        public Nullable<System.DateTime> RecordCreatedDateTime { get; set; }
        public Nullable<System.Int32> AmadeusSvcCount { get; set; }
        public string ContactInfo { get; set; }
        public Nullable<decimal> ServicesFare { get; set; }
    }
}
