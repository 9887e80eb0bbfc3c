/*
 * Sends mail through System.Net.Mail's SmtpClient, configured from the "Email" configuration
 * section or from values passed to Config. Each configuration change builds a new SmtpClient from
 * the shared settings object. SendMailNotificationEx sends one message synchronously, records the
 * outcome in MailSent and logs failures instead of throwing. The async variant runs the same
 * synchronous send on a thread-pool thread.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

using Newtonsoft.Json;

using Bradeto.Common.Extensions;

using System.ComponentModel;
using System.Net;
using System.Net.Mail;

namespace Bradeto.Common.Inet
{
    public class SrxEmailClient
    {
        private SrxEmailClientPoco _config;
        private ILogger _logger;
        SmtpClient _smtpClient;
        public bool MailSent { get; set; } = false;
        public SrxEmailClientPoco GetConfig() => _config;
        /// <summary>
        /// Rebuilds the client from _config each time, so changes to _config take effect only after
        /// this runs. An empty User switches to the process's default credentials instead of a user
        /// name and password.
        /// </summary>
        private void _doConfig()
        {
            _smtpClient = new SmtpClient(_config.Server, _config.Port);
            _smtpClient.UseDefaultCredentials = string.IsNullOrEmpty(_config.User);
            if (!_smtpClient.UseDefaultCredentials)
            {
                _smtpClient.Credentials = new NetworkCredential()
                {
                    UserName = _config.User,
                    Password = _config.Pass
                };
            }
            _smtpClient.EnableSsl = _config.Tls;
            return;
        }
        public SrxEmailClient()
        {
            // Get returns null when the section binds to nothing, and _doConfig then fails on the
            // null settings, so the section must exist before this constructor is used.
            _config = GarratroAppSettings.Config.GetSection("Email").Get<SrxEmailClientPoco>();
            _doConfig();
        }
        /// <summary>
        /// Overwrites fields of the object bound from configuration, then rebuilds the client.
        /// </summary>
        public void Config(string host, UInt16 port, string user, string pass, bool secure)
        {
            _config.Server = host;
            _config.Port = port;
            _config.User = user;
            _config.Pass = pass;
            _config.Tls = secure;
            _doConfig();
        }
        public SrxEmailClient(ILogger logger) : this()
        {
            _logger = logger;
        }

        public async Task<bool> SendEmailNotificationExAsync(string subject, string message, string sendTo, string sendCc, string sendBcc, string sendFrom, bool isHtml = true)
        {
            return await Task.Run(() => SendMailNotificationEx(subject, message, sendTo, sendCc, sendBcc, sendFrom, isHtml));
        }
        public bool SendMailNotificationEx(string subject, string message, string sendTo, string sendCc, string sendBcc, string sendFrom, bool isHtml = true)
        {
            try
            {
                // The logged settings leave out Pass.
                _logger?.LogDebug($" -> Loaded Email Configuration: {JsonConvert.SerializeObject(new { _config.Server, _config.Port, _config.User, _config.Tls, _config.From, _config.Bcc, _config.Cc })}");

                // A configured From takes priority over sendFrom. The next line still uses
                // sendFrom whenever it contains the domain fragment tested there.
                var realFrom = !string.IsNullOrEmpty(_config.From) ? _config.From : sendFrom;
                if (sendFrom != null && sendFrom.NxContains("@vendorcorp")) realFrom = sendFrom;

                // The sender's display name is the address itself. sendTo must be a single
                // address; a malformed one throws FormatException, which the catch turns into a
                // false result.
                MailMessage maileMsg = new MailMessage(new MailAddress(realFrom, realFrom), new MailAddress(sendTo));
                if (!string.IsNullOrEmpty(sendCc))
                {
                    // Cc and Bcc take comma-separated lists with blank entries dropped, so three
                    // entries with one blank add two recipients.
                    var ccItems = sendCc.Split(",", StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries);
                    foreach (var item in ccItems)
                    {
                        maileMsg.CC.Add(new MailAddress(item.Trim()));
                    }
                }
                if (!string.IsNullOrEmpty(sendBcc))
                {
                    var ccItems = sendBcc.Split(",", StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries);
                    foreach (var item in ccItems)
                    {
                        maileMsg.Bcc.Add(new MailAddress(item.Trim()));
                    }
                }
                maileMsg.Body = message;
                maileMsg.Body += Environment.NewLine;
                maileMsg.IsBodyHtml = isHtml;
                if (isHtml)
                {
                    // "\r\n" is replaced first so that a Windows line break becomes one <br />
                    // rather than two. The newline appended above also becomes a trailing <br />.
                    maileMsg.Body = maileMsg.Body.Replace("\r\n", "<br />").Replace("\n", "<br />");
                }
                maileMsg.Subject = subject;
                _smtpClient.SendCompleted += new SendCompletedEventHandler(SendCompletedCallback);
                // MailSent is cleared here and set again only after Send returns, so the method
                // returns false whenever any step above or the send itself throws.
                MailSent = false;
                MailResponse = string.Empty;
                // The timeout is in milliseconds, so this is 30 seconds.
                _smtpClient.Timeout = 30 * 1000;
                _smtpClient.Send(maileMsg);
                MailSent = true;
            }
            catch (Exception exp)
            {
                _logger?.LogError($"SendMailNotificationEx() Exception: {exp.Message}");
            }
            return MailSent;
        }

        public string MailResponse { get; set; } = "";
        /// <summary>
        /// Records the outcome carried by the completion arguments in MailResponse of the client
        /// passed as UserState, then logs it.
        /// </summary>
        private static void SendCompletedCallback(object sender, AsyncCompletedEventArgs e)
        {
            var ourClient = (SrxEmailClient)e?.UserState;
            string response = "--- Email Send Complete ---\n";
            try
            {
                if (e.Cancelled)
                {
                    ourClient.MailResponse = "Send canceled.";
                }
                if (e.Error != null)
                {
                    ourClient.MailResponse = e.Error.ToString();
                }
                else
                {
                    ourClient.MailResponse = "Message sent.";
                    ourClient.MailSent = true;
                }
                response += $"{ourClient?.MailResponse}\n";
            }
            catch (Exception exc)
            {
                response += $"{exc.Message}\n";
            }
            ourClient?._logger?.LogInformation($"{response}\n--- Email Send Complete ---");
        }

        /// <summary>
        /// Bound from the Email section. Port is a ushort, and Tls sets EnableSsl on the client.
        /// </summary>
        public class SrxEmailClientPoco()
        {
            public string Server { get; set; }
            public ushort Port { get; set; }
            public string User { get; set; }
            public string Pass { get; set; }
            public bool Tls { get; set; }
            public string From { get; set; }
            public string Bcc { get; set; }
            public string Cc { get; set; }
        }
    }



}
