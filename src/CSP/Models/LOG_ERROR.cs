/*
 * Maps one error log row: the error text and the non-nullable time it was written.
 */
using System;

namespace CSP.Models
{
    public class LOG_ERROR
    {
        public int Id { get; set; }
        public string ErrorInfo { get; set; }
        public System.DateTime CreatedDateTime { get; set; }
    }
}
