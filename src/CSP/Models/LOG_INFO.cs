/*
 * Maps one info log row: a message and the non-nullable time it was written.
 */
using System;

namespace CSP.Models
{
    public class LOG_INFO
    {
        public int Id { get; set; }
        public string Message { get; set; }
        public System.DateTime CreatedDateTime { get; set; }
    }
}
