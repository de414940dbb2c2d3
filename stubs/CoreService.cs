// Stand-in for the document platform service, which can't be had here (see README.md): only
// the members that the export calls. It reads the templates from the export's own database,
// through the connection string eDocumentConnectionString and the provider that it names.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.Common;
using eDocument.Core.Services.Service;

namespace eDocument.Core.Services
{
    public class CoreService
    {
        public static readonly CoreService Default = new CoreService();

        public GetTemplatesResponse GetTemplates()
        {
            var response = new GetTemplatesResponse { Templates = new List<TemplateInfo>() };
            try
            {
                using (var connection = Open())
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = "SELECT eDocumentTemplateID, ShortName FROM dbo.eDocumentTemplate";
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                            response.Templates.Add(new TemplateInfo { eDocumentTemplateID = reader.GetGuid(0), ShortName = reader.GetString(1) });
                    }
                }
                response.IsSuccess = true;
            }
            catch (Exception ex)
            {
                response.Message = ex.Message;
            }
            return response;
        }

        /// <summary>
        /// The version binary of the template's current version. The export passes no version id,
        /// and the current version is the one it asks for.
        /// </summary>
        public GetEDocumentTemplateResponse GetEDocumentTemplate(string shortName, Guid? versionId)
        {
            var response = new GetEDocumentTemplateResponse();
            try
            {
                using (var connection = Open())
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = @"SELECT v.VersionBinary FROM dbo.eDocumentTemplate t
                        INNER JOIN dbo.eDocumentTemplateVersion v ON t.CurrentEDocumentTemplateVersionID = v.eDocumentTemplateVersionID
                        WHERE t.ShortName = @shortName";
                    var parameter = command.CreateParameter();
                    parameter.ParameterName = "shortName";
                    parameter.Value = shortName;
                    command.Parameters.Add(parameter);

                    var binary = command.ExecuteScalar();
                    if (binary == null)
                    {
                        response.Message = "No template with the short name " + shortName;
                        return response;
                    }
                    response.eDocumentTemplate = new EDocumentTemplate { VersionBinary = binary as byte[] };
                    response.IsSuccess = true;
                }
            }
            catch (Exception ex)
            {
                response.Message = ex.Message;
            }
            return response;
        }

        private static DbConnection Open()
        {
            var settings = ConfigurationManager.ConnectionStrings["eDocumentConnectionString"];
            var connection = DbProviderFactories.GetFactory(settings.ProviderName).CreateConnection();
            connection.ConnectionString = settings.ConnectionString;
            connection.Open();
            return connection;
        }
    }
}

namespace eDocument.Core.Services.Service
{
    public class ServiceResponse
    {
        public bool IsSuccess { get; set; }
        public string Message { get; set; }
    }

    public class GetTemplatesResponse : ServiceResponse
    {
        public List<TemplateInfo> Templates { get; set; }
    }

    public class TemplateInfo
    {
        public Guid eDocumentTemplateID { get; set; }
        public string ShortName { get; set; }
    }

    public class GetEDocumentTemplateResponse : ServiceResponse
    {
        public EDocumentTemplate eDocumentTemplate { get; set; }
    }

    public class EDocumentTemplate
    {
        public byte[] VersionBinary { get; set; }
    }
}
