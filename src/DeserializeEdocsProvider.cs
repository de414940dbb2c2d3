/*
 * Builds a process-wide list that pairs each template's ID, as a string, with the captions of the
 * LOS subject items stored in that template's serialized document. Preload fetches all templates,
 * loads each one by short name, deserializes its binary version and appends one pair per non-null
 * subject item. A failure for a single template is logged and that template is skipped, while a
 * failed template list is logged and thrown. Global and GetXmlData then copy the public static
 * list into application state.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Hosting;
using eDocument.Core;
using eDocument.Core.Services;
using eDocument.Core.Services.Service;
using eDocument.DOM;
using Common.Logging;

namespace NorlaDor
{
    public class DeserializeEdocsProvider : IProcessHostPreloadClient
    {
        /// <summary>
        /// The key is the template ID string and the value is a caption, so a template with three
        /// subject items adds three pairs; duplicates are kept. The list is null until Preload
        /// first runs.
        /// </summary>
        public static List<KeyValuePair<string, string>> LosEmneordCollection;

        private static readonly ILog log = LogManager.GetLogger(typeof(DeserializeEdocsProvider).FullName);

        public void Preload(string[] parameters)
        {
            log.DebugFormat("DeserializeEdocsProvider starting. ");
            // Each call replaces the list, so a list that was copied elsewhere earlier keeps its
            // old contents.
            LosEmneordCollection = new List<KeyValuePair<string, string>>();
            var templatesResponse = CoreService.Default.GetTemplates();

            if (templatesResponse.IsSuccess)
            {
                try
                {
                    foreach (var template in templatesResponse.Templates)
                    {
                        var templateResponse = CoreService.Default.GetEDocumentTemplate(template.ShortName, null);

                        if (templateResponse.IsSuccess)
                        {
                            try
                            {
                                var editDocument = BinaryDeserializer.Deserialize(templateResponse.eDocumentTemplate.VersionBinary);

                                // If any link in this chain is missing, the template has no
                                // keywords and nothing is added for it.
                                if (editDocument != null && editDocument.DublinCoreMeta != null &&
                                    editDocument.DublinCoreMeta.LosSubject != null &&
                                    editDocument.DublinCoreMeta.LosSubject.LosSubjectItems != null)
                                {
                                    foreach (LosSubjectItem losItem in editDocument.DublinCoreMeta.LosSubject.LosSubjectItems)
                                    {
                                        if (losItem == null)
                                            continue;

                                        LosEmneordCollection.Add(new KeyValuePair<string, string>(template.eDocumentTemplateID.ToString(), losItem.Caption));
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                log.WarnFormat("Edoc deserialization failed. Message: {0} ", ex.Message);
                            }
                        }
                        else
                        {
                            log.ErrorFormat("GetEDocumentTemplate-response failed: {0}", templateResponse.Message);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Reached only when something outside the per-template try fails; the loop
                    // stops, but pairs already added stay in the list.
                    log.WarnFormat("Edoc deserialization failed. Message: {0} ", ex.Message);
                }
            }
            else
            {
                log.ErrorFormat("GetTemplates failed. Message: {0} ", templatesResponse.Message);
                // Thrown after logging so the caller sees the failure; the freshly created list
                // stays empty.
                throw new Exception(templatesResponse.Message);
            }

            log.DebugFormat("DeserializeEdocsProvider finished. ");

        }
    }
}
