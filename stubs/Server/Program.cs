// Stand-in for what the app reaches outside the phone, listening on 127.0.0.1 only:
// - the station's web API (http://www.music-api.example/inc/apiMusic.php, reached through the host's
//   HTTP proxy setting): it runs the posted SQL (form field data, base64), as given, on MariaDB. A
//   select answers with a JSON array of row objects; the insert key answers {"rows": n}, the number
//   of rows the statement changed.
// - the mail server, on the served SmtpServer package: it offers STARTTLS with a certificate it
//   makes and writes out for the host to trust, and prints and keeps each message it receives.
// Settings (environment): PRIVALOR_API_URL, PRIVALOR_DB, PRIVALOR_SMTP_PORT, PRIVALOR_SMTP_CERT.
using System.Buffers;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using MimeKit;
using MySqlConnector;
using SmtpServer;
using SmtpServer.Protocol;
using SmtpServer.Storage;

StationServer.StartMail(int.Parse(StationServer.Setting("PRIVALOR_SMTP_PORT", "5025")));
WebApplication api = StationServer.StartApi(StationServer.Setting("PRIVALOR_API_URL", "http://127.0.0.1:5080"),
    StationServer.Setting("PRIVALOR_DB", "Server=/run/mysqld/mysqld.sock;Protocol=Unix;User ID=privalor;Password=privalor;Database=privalor"));
Console.WriteLine("Web API on " + string.Join(", ", api.Urls) + ", mail server on port " + StationServer.Setting("PRIVALOR_SMTP_PORT", "5025"));
await api.WaitForShutdownAsync();

public static class StationServer
{
    public static string Setting(string name, string fallback) => Environment.GetEnvironmentVariable(name) ?? fallback;

    public static string CertificateFile => Setting("PRIVALOR_SMTP_CERT", Path.Combine(Path.GetTempPath(), "privalor-smtp.cer"));

    public static WebApplication StartApi(string url, string connectionString)
    {
        WebApplicationBuilder builder = WebApplication.CreateSlimBuilder();
        builder.Logging.ClearProviders();
        WebApplication app = builder.Build();
        app.MapPost("/inc/apiMusic.php", async (HttpRequest request) =>
        {
            IFormCollection form = await request.ReadFormAsync();
            string sql = Encoding.UTF8.GetString(Convert.FromBase64String(form["data"]));
            await using MySqlConnection connection = new MySqlConnection(connectionString);
            await connection.OpenAsync();
            MySqlCommand command = new MySqlCommand(sql, connection);
            if (form["key"] == "<api-key-insert>")
            {
                return Results.Json(new { rows = await command.ExecuteNonQueryAsync() });
            }

            List<Dictionary<string, object>> rows = new List<Dictionary<string, object>>();
            await using MySqlDataReader reader = await command.ExecuteReaderAsync();
            while (await reader.ReadAsync())
            {
                Dictionary<string, object> row = new Dictionary<string, object>();
                for (int i = 0; i < reader.FieldCount; i++)
                {
                    row[reader.GetName(i)] = reader.IsDBNull(i) ? null : reader.GetValue(i);
                }
                rows.Add(row);
            }
            return Results.Json(rows);
        });
        app.Urls.Add(url);
        app.Start();
        return app;
    }

    public static MailStore StartMail(int port)
    {
        MailStore store = new MailStore();
        File.WriteAllBytes(CertificateFile, store.Certificate.Export(X509ContentType.Cert));
        ISmtpServerOptions options = new SmtpServerOptionsBuilder()
            .ServerName("localhost")
            .Endpoint(endpoint => endpoint.Endpoint(new IPEndPoint(IPAddress.Loopback, port)).Certificate(store.Certificate))
            .Build();
        SmtpServer.ComponentModel.ServiceProvider services = new SmtpServer.ComponentModel.ServiceProvider();
        services.Add(store);
        _ = new SmtpServer.SmtpServer(options, services).StartAsync(CancellationToken.None);
        return store;
    }

    public class MailStore : MessageStore
    {
        public X509Certificate2 Certificate { get; } = new CertificateRequest("CN=localhost", RSA.Create(2048), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
            .CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(1));

        public List<MimeMessage> Messages { get; } = new List<MimeMessage>();

        public override Task<SmtpResponse> SaveAsync(ISessionContext context, IMessageTransaction transaction, ReadOnlySequence<byte> buffer, CancellationToken cancellationToken)
        {
            MimeMessage message = MimeMessage.Load(new MemoryStream(buffer.ToArray()));
            Console.WriteLine("Mail from " + message.From + " to " + message.To + ": " + message.Subject + Environment.NewLine + message.TextBody);
            lock (Messages)
            {
                Messages.Add(message);
            }
            return Task.FromResult(SmtpResponse.Ok);
        }
    }
}
