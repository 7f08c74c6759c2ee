/*
 * Maps one reply template: its name, message body and active flag.
 */
using System;

namespace CSP.Models
{
    public class MAIL_TEMPLATES
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string MessageBody { get; set; }
        public Nullable<bool> ActiveStatus { get; set; }
    }
}
