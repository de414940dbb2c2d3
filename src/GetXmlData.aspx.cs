/*
 * Serves an XML export of published template subscriptions, for consumers with operation model 0,
 * as a downloadable file. Page_Load points the page's SqlDataSource at the query. CreateXml then
 * makes sure the LOS keyword list is in application state, runs the query and writes one service
 * element per current subscription that has a municipality number. Each element holds a Norwegian
 * title, URL and keywords, plus an optional English block. The finished text is schema-validated,
 * the outcome is only logged, and the text is returned for the response.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml;
using System.Xml.Schema;
using Common.Logging;

namespace NorlaDor
{

    public partial class GetXmlData : System.Web.UI.Page
    {
        /// <summary>
        /// Titles come from the TemplateNames resource files, looked up by template short name with
        /// the form ID as a fallback key.
        /// </summary>
        private readonly ResourceManager _templateResourceManager;
        private static ILog _log = LogManager.GetLogger(typeof(GetXmlData).FullName);
        private static readonly object _preloadLock = new object();

        public GetXmlData()
        {
            _templateResourceManager = new ResourceManager("TemplateNames");
        }

        protected void Page_Load(object sender, EventArgs e)
        {

            // Column order matters because CreateXml reads rows by position: 0 consumer name, 1
            // username, 2 template ID, 3 name, 4 short name, 5 form ID, 6 version date, 7-9
            // culture lists, 10-11 from/to dates, 12 municipality number. The WHERE tests a
            // Consumer column, so rows without a consumer drop out despite the LEFT OUTER JOIN.
            var selectStatement = @"
					SELECT
						dbo.Consumer.Name AS ConsumerName, dbo.Consumer.Username AS ConsumerUsername,
						dbo.Subscription.eDocumentTemplateID AS TemplateID, dbo.eDocumentTemplate.Name AS TemplateName, 
						dbo.eDocumentTemplate.ShortName AS TemplateShortName, dbo.eDocumentTemplate.FormID AS TemplateFormID, 
						dbo.eDocumentTemplateVersion.CreatedOn AS TemplateVersionUpdatedDate, dbo.Consumer.AvailableCultures AS CulturesOnConsumer, 
						dbo.Subscription.AvailableCultures AS CulturesOnSubscription, dbo.eDocumentTemplate.AvailableCultures AS CulturesOnTemplate,
						dbo.Subscription.FromDate AS FromDate, dbo.Subscription.ToDate AS ToDate, 
                        dbo.Consumer.Kommunenr AS Kommunenr
					FROM
						dbo.Subscription INNER JOIN
						dbo.eDocumentTemplate ON dbo.Subscription.eDocumentTemplateID = dbo.eDocumentTemplate.eDocumentTemplateID INNER JOIN
						dbo.eDocumentTemplateVersion ON 
						dbo.eDocumentTemplate.CurrentEDocumentTemplateVersionID = dbo.eDocumentTemplateVersion.eDocumentTemplateVersionID LEFT OUTER JOIN
						dbo.Consumer ON dbo.Subscription.SubscribedByConsumerID = dbo.Consumer.ConsumerID
					WHERE
						(dbo.eDocumentTemplate.IsPublished = 1) AND (dbo.Consumer.OperationModel = 0)
					ORDER BY ConsumerName, TemplateName";

            SqlDataSource1.ConnectionString =
                ConfigurationManager.ConnectionStrings["eDocumentConnectionString"].ConnectionString;


            // This must be set before CreateXml, which calls Select on this data source.
            SqlDataSource1.SelectCommand = selectStatement;


            string resultXml = CreateXml();
            Response.ContentType = "text/xml";

            Response.AppendHeader("Content-Disposition", "attachment; filename=" + "Kommunale og fylkeskommunale tjenester.xml");
            Response.Write(resultXml);
            // Ends the response so that no page markup follows the XML.
            Response.End();
        }

        public string CreateXml()
        {
            // Lazily fills the application-wide keyword list on first use if Application_Start
            // stored null; the lock lets only one of two concurrent first requests run Preload.
            lock (_preloadLock)
            {
                // If Preload throws because the template list could not be fetched, application
                // state stays null and the next request tries again.
                if (HttpContext.Current.Application["losEmneordCollection"] == null)
                {
                    DeserializeEdocsProvider provider = new DeserializeEdocsProvider();
                    provider.Preload(null);
                    HttpContext.Current.Application["losEmneordCollection"] = DeserializeEdocsProvider.LosEmneordCollection;
                }
            }

            // This is null when the entry is missing, and the keyword step below is then skipped.
            var losEmneordCollection = HttpContext.Current.Application["losEmneordCollection"] as List<KeyValuePair<string, string>>;

            // Used as a format string: {0} receives the consumer username and {1} the template
            // short name.
            var serviceUrl = ConfigurationManager.AppSettings["Kommune247.Url"];

            MemoryStream stream = new MemoryStream();
            XmlWriter xtw = XmlWriter.Create(stream, new XmlWriterSettings
            {
                Encoding = Encoding.UTF8,
                Indent = true
            });
            // A new DateTimeFormatInfo is culture-invariant, so its sortable pattern gives
            // yyyy-MM-ddTHH:mm:ss with no time zone.
            var dt = new DateTimeFormatInfo();
            // Passing true writes standalone="yes" in the XML declaration.
            xtw.WriteStartDocument(true);
            xtw.WriteStartElement("service-export");


            // Declares the xsi prefix that the schema-location attribute on the next line needs.
            xtw.WriteAttributeString("xmlns", "xsi", null, "http://www.w3.org/2001/XMLSchema-instance");
            xtw.WriteAttributeString("xsi", "noNamespaceSchemaLocation", null, "http://www.norge.no/api/export/xsd/v1.0");


            xtw.WriteStartElement("header");
            xtw.WriteElementString("provider-id", "provider.example");
            xtw.WriteElementString("timestamp", DateTime.Now.ToString(dt.SortableDateTimePattern));
            xtw.WriteEndElement();

            xtw.WriteStartElement("services");

            DataView view = (DataView)SqlDataSource1.Select(DataSourceSelectArguments.Empty);

            // Rows arrive in the SQL ORDER BY order, by consumer and then template name; rows
            // outside their subscription dates are skipped.
            foreach (DataRow row in view.Table.Rows)
            {
                if (IsSubscriptionCurrent(row))
                {
                    string koNumberFromEDoc = string.Empty;
                    Int16 num;
                    // Prefers the Kommunenr column, then the username, taking whichever parses as
                    // a 16-bit integer. The original text is kept, so "0301" stays "0301". A row
                    // where neither parses gets no service element.
                    if (Int16.TryParse(row.ItemArray[12].ToString(), out num))
                        koNumberFromEDoc = row.ItemArray[12].ToString();
                    else if (Int16.TryParse(row.ItemArray[1].ToString(), out num))
                        koNumberFromEDoc = row.ItemArray[1].ToString();

                    if (!string.IsNullOrWhiteSpace(koNumberFromEDoc))
                    {
                        xtw.WriteStartElement("service");
                        var templateId = (Guid)row.ItemArray[2];

                        // Joins the municipality number and the template ID, e.g. "0301_" plus the
                        // GUID, so one template under two municipalities gets two distinct IDs.
                        xtw.WriteElementString("service-id", koNumberFromEDoc + "_" + templateId);
                        xtw.WriteElementString("last-updated", ((DateTime)row.ItemArray[6]).ToString(dt.SortableDateTimePattern));
                        xtw.WriteElementString("municipality-number", koNumberFromEDoc);
                        // Looks up the Norwegian title by short name, then by form ID, walking up
                        // to the invariant resources; if nothing is found, the database template
                        // name is used.
                        var title = _templateResourceManager.Get((string)row.ItemArray[4], new CultureInfo("no"), (string)row.ItemArray[5]);
                        if (string.IsNullOrEmpty(title))
                            title = (string)row.ItemArray[3];
                        xtw.WriteElementString("title", title);

                        xtw.WriteElementString("url",
                            string.Format(serviceUrl, row.ItemArray[1].ToString(), (string)row.ItemArray[4]));
                        if (losEmneordCollection != null)
                        {
                            // Keys were stored as the template ID's string form, so matching
                            // compares strings. The element is written only when at least one
                            // keyword exists, with one emneord per matching pair.
                            if (losEmneordCollection.Any(x => x.Key == templateId.ToString()))
                            {
                                xtw.WriteStartElement("los-emneord", "");
                                foreach (KeyValuePair<string, string> item in losEmneordCollection)
                                {
                                    if (item.Key == templateId.ToString())
                                        xtw.WriteElementString("emneord", item.Value);
                                }
                                xtw.WriteEndElement();
                            }
                        }

                        // Culture columns may be NULL; turning them into empty strings lets the
                        // Contains checks below run without null tests.
                        var availableCulturesOnConsumer = ((row.ItemArray[7] != DBNull.Value)
                                                                 ? (string)row.ItemArray[7]
                                                                 : string.Empty);
                        var availableCulturesOnSubscription = ((row.ItemArray[8] != DBNull.Value)
                                                                     ? (string)row.ItemArray[8]
                                                                     : string.Empty);
                        var availableCulturesOnTemplate = ((row.ItemArray[9] != DBNull.Value)
                                                                 ? (string)row.ItemArray[9]
                                                                 : string.Empty);


                        // These are substring checks: the English block appears when the consumer
                        // lists "en" and either the subscription or the template does, so "no,en"
                        // passes.
                        if (availableCulturesOnConsumer.Contains("en"))
                        {

                            if (availableCulturesOnSubscription.Contains("en") ||
                                availableCulturesOnTemplate.Contains("en"))
                            {
                                var engTitle = _templateResourceManager.Get((string)row.ItemArray[4], new CultureInfo("en"), (string)row.ItemArray[5]);
                                if (string.IsNullOrEmpty(engTitle))
                                    engTitle = (string)row.ItemArray[3];

                                xtw.WriteStartElement("english");
                                xtw.WriteElementString("title", engTitle);

                                // Appends the culture query to the format string before
                                // formatting, so the URL carries the same username and short name
                                // plus ?culture=en.
                                xtw.WriteElementString("url",
                                    string.Format(serviceUrl + "?culture=en", (string)row.ItemArray[1],
                                                  (string)row.ItemArray[4]));
                                xtw.WriteEndElement();
                            }
                        }

                        // Closes the service element opened for this row.
                        xtw.WriteEndElement();

                    }
                }
            }

            // Closes services, and the next call closes service-export.
            xtw.WriteEndElement();

            xtw.WriteEndElement();

            // Flushing and closing first puts all buffered output in the stream before it is
            // rewound and read back as a string.
            xtw.Flush();
            xtw.Close();
            string xmlString;
            using (stream)
            {
                stream.Position = 0;
                StreamReader streamReader = new StreamReader(stream);
                xmlString = streamReader.ReadToEnd();
            }
            // The XML is returned whether or not validation succeeds.
            ValidateXML(xmlString);

            return xmlString;
        }

        /// <summary>
        /// Both bounds are inclusive and a NULL bound is open, so a row with no dates is always
        /// current, while a row whose ToDate has passed is skipped.
        /// </summary>
        private static bool IsSubscriptionCurrent(DataRow row)
        {
            var addToDocument = true;
            // Local time, compared directly with the stored dates.
            var now = DateTime.Now;

            if (row.ItemArray[10] != DBNull.Value)
            {
                var fromDate = (DateTime)row.ItemArray[10];
                if (DateTime.Compare(now, fromDate) < 0)
                {
                    addToDocument = false;
                }
            }

            if (row.ItemArray[11] != DBNull.Value)
            {
                var toDate = (DateTime)row.ItemArray[11];
                if (DateTime.Compare(now, toDate) > 0)
                {
                    addToDocument = false;
                }
            }

            return addToDocument;
        }

        /// <summary>
        /// Per thread, and reset to true by each ValidateXML, so one failed validation does not
        /// mark later or concurrent runs as not validated.
        /// </summary>
        [ThreadStatic]
        private static bool isValid = true;

        /// <summary>
        /// Reads the whole document once through a schema-validating reader and only logs the
        /// outcome. Parse errors and other exceptions are caught and logged rather than passed on
        /// to CreateXml.
        /// </summary>
        private static void ValidateXML(string xml)
        {
            isValid = true;
            try
            {
                XmlTextReader textreader = new XmlTextReader(new StringReader(xml));

                XmlValidatingReader reader = new XmlValidatingReader(textreader);
                reader.ValidationType = ValidationType.Schema;

                reader.ValidationEventHandler += new ValidationEventHandler(MyValidationEventHandler);

                // Parse the file.
                while (reader.Read()) ;
                reader.Close();

                if (isValid)
                    _log.Debug("Dokumentet er validert");
                else
                    _log.Debug("Dokumentet er ikke validert");
            }
            catch (Exception e)
            {
                _log.Error("Validate: " + e.Message);
            }


        }

        /// <summary>
        /// Because a handler is attached, schema errors arrive here instead of being thrown, so
        /// reading continues and every message is logged.
        /// </summary>
        public static void MyValidationEventHandler(object sender, ValidationEventArgs args)
        {
            isValid = false;
            _log.Debug("Validation event\n " + args.Message);
        }
    }
}
