// The service export over HTTP, from the host that `bash run.sh test` starts on the rows of
// tests/data.sql.
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Xml.Linq;
using Xunit;

namespace NorlaDor.Tests
{
    /// <summary>
    /// The tests share one export: the first test to touch Export makes the single GET, and every
    /// later test reads the same response and parsed XML, so a test can check one service while
    /// another checks the whole list.
    /// </summary>
    public class ExportTests
    {
        /// <summary>
        /// Template ids; each service-id in the export is a municipality number, an underscore and
        /// one of these ids, so the same template can appear once per municipality.
        /// </summary>
        private const string T1 = "11111111-0000-0000-0000-000000000001";
        private const string T2 = "11111111-0000-0000-0000-000000000002";
        private const string T3 = "11111111-0000-0000-0000-000000000003";
        private const string T4 = "11111111-0000-0000-0000-000000000004";

        /// <summary>
        /// The call blocks on .Result; if the host is not running or the body is not XML, the Lazy
        /// keeps that exception and every test that reads Export.Value fails with it.
        /// </summary>
        private static readonly Lazy<(HttpResponseMessage Response, XDocument Xml)> Export = new(() =>
        {
            var response = new HttpClient().GetAsync("http://127.0.0.1:8080/GetXmlData.aspx").Result;
            return (response, XDocument.Parse(response.Content.ReadAsStringAsync().Result));
        });

        /// <summary>
        /// A service element without a service-id child yields null here rather than being skipped.
        /// </summary>
        private static string[] ServiceIds =>
            Export.Value.Xml.Descendants("service").Select(s => (string)s.Element("service-id")).ToArray();

        /// <summary>
        /// Single throws when no service or more than one has the id, so each lookup also asserts
        /// that the id is unique in the export.
        /// </summary>
        private static XElement Service(string id) =>
            Export.Value.Xml.Descendants("service").Single(s => (string)s.Element("service-id") == id);

        [Fact]
        public void Export_is_an_xml_download_with_a_service_per_current_row()
        {
            var (response, xml) = Export.Value;
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Equal("text/xml", response.Content.Headers.ContentType.MediaType);
            Assert.Equal("attachment; filename=Kommunale og fylkeskommunale tjenester.xml",
                response.Content.Headers.NonValidated["Content-Disposition"].ToString());
            Assert.Equal("service-export", xml.Root.Name.LocalName);
            Assert.Equal("provider.example", (string)xml.Root.Element("header").Element("provider-id"));
            Assert.True(DateTime.TryParse((string)xml.Root.Element("header").Element("timestamp"), out _));
            // Sorting ordinally makes the check independent of the export's row order; "1201_"
            // comes before "301_" because '1' precedes '3'.
            Assert.Equal(new[] { "1201_" + T3, "301_" + T1, "301_" + T2 }, ServiceIds.OrderBy(id => id, StringComparer.Ordinal));
        }

        [Fact]
        public void Subscription_window_keeps_open_and_current_rows_only()
        {
            Assert.Contains("301_" + T1, ServiceIds);      // no bounds
            Assert.Contains("301_" + T2, ServiceIds);      // from yesterday to tomorrow
            Assert.DoesNotContain("301_" + T3, ServiceIds); // from tomorrow
            Assert.DoesNotContain("1201_" + T1, ServiceIds); // to yesterday
        }

        [Fact]
        public void Municipality_number_comes_from_kommunenr_then_numeric_username()
        {
            Assert.Equal("301", (string)Service("301_" + T1).Element("municipality-number"));
            Assert.Equal("https://kommune247.example/5001/bygg", (string)Service("301_" + T1).Element("url"));
            Assert.Equal("1201", (string)Service("1201_" + T3).Element("municipality-number"));
            // Consumer without a number, consumer with OperationModel 1, unpublished template.
            Assert.Equal(new[] { "301_" + T1 }, ServiceIds.Where(id => id.EndsWith(T1)));
            // No service ends in T4, so that template yields nothing under any municipality.
            Assert.DoesNotContain(ServiceIds, id => id.EndsWith(T4));
        }

        [Fact]
        public void Titles_come_from_short_name_then_form_id_then_database()
        {
            // run.sh test adds src/App_Data/old/TemplateNamesOld.resx, which must not be read.
            Assert.Equal("Søknad om byggetillatelse", (string)Service("301_" + T1).Element("title"));
            Assert.Equal("Søknad om barnehageplass", (string)Service("301_" + T2).Element("title"));
            Assert.Equal("Renovasjon", (string)Service("1201_" + T3).Element("title"));
        }

        [Fact]
        public void English_needs_it_on_the_consumer_and_the_subscription_or_template()
        {
            Assert.Equal("Building permit application", (string)Service("301_" + T1).Element("english").Element("title"));
            // Consumer no;en, subscription en, template no.
            var english = Service("301_" + T2).Element("english");
            Assert.Equal("Kindergarten place application", (string)english.Element("title"));
            // The English URL is the service URL with ?culture=en added, as this path has no query
            // string of its own.
            Assert.Equal("https://kommune247.example/5001/barnehage?culture=en", (string)english.Element("url"));
            // Consumer no, subscription en, template en.
            Assert.Null(Service("1201_" + T3).Element("english"));
        }

        [Fact]
        public void Keywords_are_the_captions_of_each_readable_template()
        {
            // Assert.Equal compares the sequences element by element, so the captions must come
            // out in this order and with no extra items.
            Assert.Equal(new[] { "Bygg og eiendom", "Plan" },
                Service("301_" + T1).Element("los-emneord").Elements("emneord").Select(e => (string)e));
            Assert.Null(Service("301_" + T2).Element("los-emneord"));  // no subject items
            Assert.Null(Service("1201_" + T3).Element("los-emneord")); // unreadable version binary
        }
    }
}
