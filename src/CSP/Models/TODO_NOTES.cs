/*
 * Maps one staff to-do note. Its IsDone, ActiveStatus and CreatedDate are non-nullable, so if
 * unset they default to false and DateTime.MinValue.
 */
using System;

namespace CSP.Models
{
    public class TODO_NOTES
    {
        public int Id { get; set; }
        public string ToDoNote { get; set; }
        public bool IsDone { get; set; }
        public string CreatedStaff { get; set; }
        public System.DateTime CreatedDate { get; set; }
        public bool ActiveStatus { get; set; }
    }
}
