/*
 * Reads and writes incidents, PNR info, to-do notes, comments, incident logs, attachments and mail
 * templates through one CSPEntities context per instance. Most methods log any exception through
 * Logger.Error and then rethrow it; UpdateToDoNote has no handler. Notes match only when both the
 * id and the creating staff id agree. Notes, comments and temp attachments are hidden by setting
 * ActiveStatus false rather than deleting rows. Because the context is shared, entities loaded or
 * saved by one call stay tracked for later calls on the same instance.
 */
using CSP.BL;
using CSP.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CSP.Data
{
    public class DataProcessor
    {
        /// <summary>
        /// Every method works against this one context, so tracked entities and pending changes
        /// carry over between calls.
        /// </summary>
        CSPEntities db;

        public DataProcessor()
        {
            db = new CSPEntities();
        }

        /// <summary>
        /// Returns the key the database assigned, which SaveChanges writes back onto the entity.
        /// </summary>
        internal int SaveNewIncident(INCIDENT incident)
        {
            try
            {
                db.INCIDENTS.Add(incident);
                db.SaveChanges();
                return incident.Id;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                throw;
            }
        }

        internal PNR_INFO GetPnrInfo(string pnr)
        {
            try
            {
                // FirstOrDefault gives null when no row has this PNR.
                var pnrInfo = db.PNR_INFO.Where(s => s.Pnr == pnr).FirstOrDefault();
                return pnrInfo;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                throw;
            }
        }

        internal int SaveNewIncidentLog(INCIDENT_LOGS incidentLog)
        {
            try
            {
                db.INCIDENT_LOGS.Add(incidentLog);
                db.SaveChanges();
                return incidentLog.ID;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                throw;
            }
        }

        internal List<INCIDENT> GetAllIncidents()
        {
            try
            {
                // The Id > 0 filter keeps only positive keys, and the list is newest first by Id.
                var list = db.INCIDENTS.Where(s=>s.Id>0).OrderByDescending(s => s.Id).ToList();
                return list;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                throw;
            }
        }

        internal INCIDENT GetIncidentById(int id)
        {
            try
            {
                var incident = db.INCIDENTS.Where(s => s.Id == id).FirstOrDefault();
                return incident;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                throw;
            }
        }

        /// <summary>
        /// Upserts by Pnr. An existing row takes resultPnr's property values through SetValues;
        /// otherwise resultPnr is inserted. The returned text says which branch ran.
        /// </summary>
        internal string AddUpdatePnrInfo(PNR_INFO resultPnr)
        {
            try
            {
                var dbItem = db.PNR_INFO.Where(s => s.Pnr == resultPnr.Pnr).FirstOrDefault();
                if (dbItem != null)
                {
                    db.Entry(dbItem).CurrentValues.SetValues(resultPnr);
                    db.SaveChanges();
                    return "Updated PNR Info";
                }
                else
                {
                    db.PNR_INFO.Add(resultPnr);
                    db.SaveChanges();
                    return "Added new PNR Info";
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                throw;
            }
        }

        internal List<INCIDENT> GetIncidentsByBaseEmail(string email)
        {
            try
            {
                // Matches BaseEmail exactly and orders newest first.
                var incidents = db.INCIDENTS.Where(s => s.BaseEmail == email).OrderByDescending(s=>s.Id).ToList();
                return incidents;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                throw;
            }
        }

        internal string DeleteToDoNote(int id, string staffId)
        {
            try
            {
                // Only a note with this id created by staffId matches, so "Not Found" covers both
                // a wrong id and another staff member's note. A match is marked inactive, not
                // removed.
                var dbItem = db.TODO_NOTES.Where(s => s.Id == id && s.CreatedStaff==staffId).FirstOrDefault();
                if (dbItem != null)
                {
                    dbItem.ActiveStatus = false;
                    db.SaveChanges();
                    return "Ok";
                }
                else
                {
                    return "Not Found";
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                throw;
            }
        }

        internal string AddNewToDoNote(TODO_NOTES note)
        {
            try
            {
                db.TODO_NOTES.Add(note);
                db.SaveChanges();
                // note.Id is read after SaveChanges, so the message carries the database-assigned
                // id.
                return $"To do Note: {note.Id} is Added.";
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                throw;
            }
        }

        internal string UpdateToDoNote(TODO_NOTES note)
        {
            // Matches on both id and creator, as DeleteToDoNote does. Only the note text is
            // copied, so other fields of note are left as stored. Exceptions here propagate
            // without being logged.
            var dbitem = db.TODO_NOTES.Where(s => s.Id == note.Id && s.CreatedStaff == note.CreatedStaff).FirstOrDefault();
            if (dbitem != null)
            {
                dbitem.ToDoNote = note.ToDoNote;
                db.SaveChanges();
                return $"To Do Note:{dbitem.Id} Updated.";
            }
            else
            {
                return "Not Found";
            }
        }

        internal int SaveNewComment(COMMENT_LOG commentItem)
        {
            try
            {
                db.COMMENT_LOG.Add(commentItem);
                db.SaveChanges();
                return commentItem.ID;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                throw;
            }
        }

        internal string UpdateIncident(INCIDENT incident)
        {
            try
            {
                // Only Category, Type, Remarks and Status are copied onto the stored incident;
                // every other field keeps its stored value.
                var dbItem = db.INCIDENTS.Where(s => s.Id == incident.Id).FirstOrDefault();
                if (dbItem != null)
                {
                    dbItem.Category = incident.Category;
                    dbItem.Type = incident.Type;
                    dbItem.Remarks = incident.Remarks;
                    dbItem.Status = incident.Status;

                    db.SaveChanges();
                    return "Updated Successfully !" ;
                }
                else
                {
                    return "Incident Not Found";
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                throw;
            }
        }

        internal List<COMMENT_LOG> GetCommentListByIncidentId(int incidentId)
        {
            try
            {
                // Returns only active comments, oldest first by ID.
                var list = db.COMMENT_LOG.Where(s => s.IncidentId == incidentId && s.ActiveStatus==true).OrderBy(s => s.ID).ToList();
                return list;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                throw;
            }
        }

        internal List<INCIDENT_LOGS> GetIncidentLogssByIncidentId(int incidentId)
        {
            try
            {
                var list = db.INCIDENT_LOGS.Where(s => s.IncidentId == incidentId).OrderBy(s => s.ID).ToList();
                return list;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                throw;
            }
        }

        internal INCIDENT_LOGS GetMailReplyInfoToReplyByIncidentId(int incidentId)
        {
            try
            {
                // Returns the latest inbound mail log for the incident (EmailDirection "in",
                // highest ID), or null if there is none.
                var item = db.INCIDENT_LOGS.Where(s => s.IncidentId == incidentId && s.EmailDirection == "in").OrderByDescending(s => s.ID).FirstOrDefault();
                return item;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                throw;
            }
        }

        internal ATTACHMENT SaveAttachment(ATTACHMENT attachmentDbItem)
        {
            try
            {
                db.ATTACHMENTS.Add(attachmentDbItem);
                db.SaveChanges();
                // Returns the same entity, which now carries its database-assigned key.
                return attachmentDbItem;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                throw;
            }
        }

        internal ATTACHMENTS_TEMP SaveAttachmentTemp(ATTACHMENTS_TEMP attachmentDbItem)
        {
            try
            {
                db.ATTACHMENTS_TEMP.Add(attachmentDbItem);
                db.SaveChanges();
                return attachmentDbItem;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                throw;
            }
        }

        internal List<ATTACHMENT> GetAttachemntsByIncidentId(int incidentId, string type)
        {
            try
            {
                var list = db.ATTACHMENTS.Where(s => s.IncidentId == incidentId && s.Type == type).OrderBy(s=>s.Id).ToList();
                return list;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                throw;
            }
        }

        internal List<ATTACHMENTS_TEMP> GetMailAttachemnts(int incidentId, string refCode)
        {
            try
            {
                // Temp attachments are scoped by both incident and RefCode, so batches for one
                // incident stay apart. Discarded rows with ActiveStatus false are left out.
                var list = db.ATTACHMENTS_TEMP.Where(s => s.IncidentId == incidentId && s.RefCode==refCode && s.ActiveStatus==true).OrderBy(s => s.Id).ToList();
                return list;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                throw;
            }
        }

        internal string DiscardMailAttachemntsByRefCode(string refCode)
        {
            try
            {
                // Marks every active temp attachment with this RefCode inactive, whatever its
                // incident. It saves once per row and returns "Ok" even when no row matched.
                var list = db.ATTACHMENTS_TEMP.Where(s => s.RefCode == refCode && s.ActiveStatus == true).OrderBy(s => s.Id).ToList();
                if (list != null)
                {
                    foreach (var item in list)
                    {
                        item.ActiveStatus = false;
                        db.SaveChanges();
                    }
                }                
                return "Ok";
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                throw;
            }
        }

        internal IncStat GetAllStat()
        {
            try
            {
                // Returns one row of eight counts: all incidents, those with Status Closed, Queued
                // or Hold, and the same four counts for incidents created in the last seven days.
                // GETDATE() - 7 subtracts seven days from the server's current date and time, so
                // the window is rolling and does not start at midnight. The column aliases must
                // match IncStat's property names for SqlQuery to map them.
                string sql = @"Select 
								  (Select Count(*) from[dbo].[INCIDENTS]) as CountAll, 
								  (Select Count(*) from[dbo].[INCIDENTS] where Status = 'Closed') as CountAllClosed,
								  (Select Count(*) from[dbo].[INCIDENTS] where Status = 'Queued') as CountAllQueued,
								  (Select Count(*) from[dbo].[INCIDENTS] where Status = 'Hold') as CountAllHold,
								  (Select Count(*) from[dbo].[INCIDENTS] where CreatedDate > GETDATE() - 7) as CountWeek, 
								  (Select Count(*) from[dbo].[INCIDENTS] where Status = 'Closed' AND CreatedDate > GETDATE() - 7) as CountWeekClosed,
								  (Select Count(*) from[dbo].[INCIDENTS] where Status = 'Queued' AND CreatedDate > GETDATE() - 7) as CountWeekQueued,
								  (Select Count(*) from[dbo].[INCIDENTS] where Status = 'Hold' AND CreatedDate > GETDATE() - 7) as CountWeekHold";
                var list = db.Database.SqlQuery<IncStat>(sql).FirstOrDefault();
                return list;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                throw;
            }
        }

        internal List<INCIDENT> GetRecentIncidents(int days)
        {
            // The window starts at midnight days - 1 days back: days = 1 gives today's midnight,
            // and days = 7 gives the midnight six days ago. Because the test is CreatedDate > dt,
            // a row stamped exactly at that midnight is excluded.
            DateTime dt = DateTime.Now.Date.AddDays(1 - days);
            try
            {
                var list = db.INCIDENTS.Where(s=>s.CreatedDate > dt ).OrderBy(s => s.Id).ToList();
                return list;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                throw;
            }
        }

        internal List<TODO_NOTES> GetToDoNotes(string staffId)
        {
            try
            {
                // Returns this staff member's active notes, newest CreatedDate first.
                var list = db.TODO_NOTES.Where(s => s.CreatedStaff == staffId && s.ActiveStatus == true).OrderByDescending(s => s.CreatedDate).ToList();
                return list;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                throw;
            }
        }

        internal object GetMailTemplates(int catId)
        {
            try
            {
                // Each active template becomes an anonymous object with only Id and Name, ordered
                // by Id. The list is returned as object because the anonymous type has no name.
                var templates = db.MAIL_TEMPLATES.Where(s => s.ActiveStatus == true).OrderBy(s => s.Id).Select(s => new { Id = s.Id, Name = s.Name }).ToList();
                return templates;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                throw;
            }
        }

        internal string GetMailTemplateBody(int templateId)
        {
            try
            {
                // Returns null when no template has this id. ActiveStatus is not checked here.
                var body = db.MAIL_TEMPLATES.Where(s => s.Id == templateId).Select(s => s.MessageBody).FirstOrDefault();
                return body;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                throw;
            }
        }
    }
}
