/*
 * Builds and sends mail over SMTP with System.Net.Mail, plus a helper that logs in to a POP3
 * server first. The public Send and SendAsync methods take the server, the account and the default
 * sender, then `;`-separated recipient lists with matching name lists, and an optional body and
 * attachments. Each method builds one MailMessage, sets Sender to the default account when From
 * differs from it, adds the first To in the constructor and the rest in loops, then hands the
 * message to an SmtpClient. SendAsync is finished by SendCompletedCallback, which writes the
 * static m_canceled and m_error fields and completes the caller's own TaskCompletionSource. One
 * Send overload first cleans raw `Name <address>` lists through FilterEmailNames and
 * FilterEmailAddresses.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Net.Sockets;
using System.Threading.Tasks;
using Microsoft.VisualBasic;
using MimeTypes;

namespace DALSATIX.Net
{
    /// <summary>
    /// Holds only static members, so every caller shares the two status fields below.
    /// </summary>
    public sealed class Email
    {
        /// <summary>
        /// Set by SendCompletedCallback to the Cancelled flag of the most recent completed
        /// asynchronous send, whichever caller started it.
        /// </summary>
        private static bool m_canceled = false;
        /// <summary>
        /// Holds the text of the last asynchronous send error; it is written only when an error
        /// occurs, so a later successful send leaves the earlier text in place.
        /// </summary>
        private static string m_error = null;

        /// <summary>
        /// Private so that the class cannot be instantiated; callers use the static methods.
        /// </summary>
        private Email()
        {
        }

        /// <summary>
        /// Logs in to a POP3 server with USER and PASS, checking each line the server sends back,
        /// and throws on the first reply that is missing or does not start with "+OK". A normal
        /// return means the server accepted both commands; the stream is then disposed, which ends
        /// the exchange.
        /// </summary>
        public static void PopBeforeSmtpAuth(string host, string user, string password)
        {
            // Both timeouts are in milliseconds, so a silent server makes ReadLine or a write fail
            // after 15 seconds instead of blocking forever.
            TcpClient client = new TcpClient
            {
                ReceiveTimeout = 15000,
                SendTimeout = 15000
            };
            // The port is fixed at 995 and the stream is used as plain text, with no TLS wrapper
            // around it.
            client.Connect(host, 995);
            using (NetworkStream stream = client.GetStream())
            {
                // Writer and reader share one NetworkStream: commands go out through the writer,
                // and the server's one-line replies come back through the reader.
                StreamWriter writer = new StreamWriter(stream);
                StreamReader reader = new StreamReader(stream);

                // make sure it's ready
                string response = reader.ReadLine();
                // ReadLine returns null only when the peer has closed the connection, so this
                // becomes an EndOfStreamException naming the step instead of a null reference
                // later on.
                if (response == null)
                    throw new EndOfStreamException("Closed by peer at: Connect");
                // POP3 starts positive replies with "+OK" and errors with "-ERR"; an ordinal
                // prefix check accepts only the exact positive marker.
                if (!response.StartsWith("+OK", StringComparison.Ordinal))
                    throw new InvalidOperationException(string.Format("Error at connect: '{0}'", response));

                // authenticate
                writer.WriteLine(string.Format("USER {0}", user));
                // StreamWriter buffers its output, so without Flush the command never reaches the
                // server and the following ReadLine would wait until the receive timeout.
                writer.Flush();
                response = reader.ReadLine();
                if (response == null)
                    throw new EndOfStreamException("Closed by peer at: USER");
                if (!response.StartsWith("+OK", StringComparison.Ordinal))
                    throw new InvalidOperationException(string.Format("Error on USER: '{0}'", response));

                // The password is sent only after USER has been accepted, because each step throws
                // before the next command is written.
                writer.WriteLine(string.Format("PASS {0}", password));
                writer.Flush();
                response = reader.ReadLine();
                if (response == null)
                    throw new EndOfStreamException("Closed by peer at: PASS");
                if (!response.StartsWith("+OK", StringComparison.Ordinal))
                    throw new InvalidOperationException(string.Format("Error on PASS: '{0}'", response));
            }
        }

        /// <summary>
        /// Single-attachment form of the list overload: it wraps one name and one stream into
        /// one-element lists and passes every other argument through unchanged.
        /// </summary>
        public static void Send(
            string emailServer,
            int emailPort,
            string emailUserName,
            string emailPassword,
            string emailDefaultName,
            string emailDefaultAddress,
            string fromName,
            string fromAddress,
            string toName,
            string toAddress,
            string ccName,
            string ccAddress,
            string bccName,
            string bccAddress,
            string subject,
            string body,
            bool isBodyHtml,
            bool isSsl,
            string documentNamePdf = null,
            Stream memoryStreamPdf = null
        )
        {
            List<string> documentNameListPdf = null;
            List<Stream> memoryStreamListPdf = null;

            // The attachment is used only when both name and stream are given; if either is null,
            // both lists stay null and the message goes out with no attachment.
            if (documentNamePdf != null && memoryStreamPdf != null)
            {
                documentNameListPdf = new List<string>  {
                    documentNamePdf
                };
                memoryStreamListPdf = new List<Stream>  {
                   memoryStreamPdf
                };
            }

            Send(
                emailServer, emailPort,
                emailUserName, emailPassword,
                emailDefaultName, emailDefaultAddress,
                fromName, fromAddress,
                toName, toAddress,
                ccName, ccAddress,
                bccName, bccAddress,
                subject, body,
                isBodyHtml, isSsl,
                documentNameListPdf, memoryStreamListPdf
            );
        }

        /// <summary>
        /// Sends synchronously: it fills in missing names and senders from defaults, builds the
        /// message, attaches the paired name/stream lists and blocks in SmtpClient.Send until the
        /// server has taken the message or an exception is thrown.
        /// </summary>
        public static void Send(
            string emailServer,
            int emailPort,
            string emailUserName,
            string emailPassword,
            string emailDefaultName,
            string emailDefaultAddress,
            string fromName,
            string fromAddress,
            string toName,
            string toAddress,
            string ccName,
            string ccAddress,
            string bccName,
            string bccAddress,
            string subject,
            string body,
            bool isBodyHtml,
            bool isSsl,
            List<string> documentNameListPdf,
            List<Stream> memoryStreamListPdf)
        {
            // An empty From address replaces both address and name with the account defaults, so
            // any fromName given with an empty address is dropped.
            if (fromAddress == null || fromAddress.IsNullOrEmpty())
            {
                fromAddress = emailDefaultAddress;
                fromName = emailDefaultName;
            }

            // A missing display name falls back to the address itself; the same rule is applied to
            // To, CC and BCC below, which keeps name and address lists the same length when no
            // names are given.
            if (fromName == null || fromName.IsNullOrEmpty())
            {
                fromName = fromAddress;
            }

            if (toName == null || toName.IsNullOrEmpty())
            {
                toName = toAddress;
            }
            if (ccName == null || ccName.IsNullOrEmpty())
            {
                ccName = ccAddress;
            }
            if (bccName == null || bccName.IsNullOrEmpty())
            {
                bccName = bccAddress;
            }

            // Addresses and names are split on ';' only, with no comma handling; position i in the
            // name array belongs to position i in the address array.
            string[] tos = toAddress.Split(';');
            string[] tosName = toName.Split(';');

            string[] froms = fromAddress.Split(';');
            string[] fromsName = fromName.Split(';');

            // Only the first From entry is used. Split always returns at least one element, so
            // index 0 exists even when the string has no ';'.
            var from = new MailAddress(froms[0].Trim(), fromsName[0].Trim());
            var to = new MailAddress(tos[0].Trim(), tosName[0].Trim());

            using (var message = new MailMessage(from, to))
            {
                if (froms[0].Trim() != emailDefaultAddress)
                {
                    message.Sender = new MailAddress(emailDefaultAddress, emailDefaultName);
                }

                message.IsBodyHtml = isBodyHtml;
                message.Subject = subject;
                message.Body = body;

                #region Adjuntos

                // Attachments are added only when both lists are non-null, non-empty and equal in
                // length; a count mismatch sends the message with no attachments and raises no
                // error.
                if (documentNameListPdf != null && documentNameListPdf.Count > 0 && memoryStreamListPdf != null && memoryStreamListPdf.Count > 0 && documentNameListPdf.Count == memoryStreamListPdf.Count)
                {
                    for (int i = 0; i <= memoryStreamListPdf.Count - 1; i++)
                    {
                        string documentNamePdf = documentNameListPdf[i];
                        Stream memoryStreamPdf = memoryStreamListPdf[i];

                        string mimeType = "application/pdf";
                        // The content type comes from the file extension; for example,
                        // "report.pdf" gives ".pdf", which is looked up in MimeTypeMap.
                        string extension = Path.GetExtension(documentNamePdf);
                        try
                        {
                            mimeType = MimeTypeMap.GetMimeType(extension);
                        }
                        catch (Exception)
                        {
                            // A failed lookup leaves the media type null, and the attachment is
                            // still created with the given file name.
                            mimeType = null;
                        }

                        // The stream is handed to the attachment as it is; disposing the message
                        // at the end of the using block also disposes its attachments and so the
                        // caller's streams.
                        var attachment = new Attachment(memoryStreamPdf, documentNamePdf, mimeType);
                        message.Attachments.Add(attachment);
                    }
                }

                #endregion

                #region Agregado de destinatarios, envios con copia y copia oculta

                // Index 0 was already given to the MailMessage constructor, so both To loops start
                // at 1.
                if (tos.Any())
                {
                    if (tos.Length == tosName.Length)
                    {
                        for (var i = 1; i <= tos.Length - 1; i++)
                        {
                            var toValue = tos[i].Trim();
                            if (toValue.NotEmpty())
                            {
                                var toName_i = tosName[i].Trim();
                                if (toName_i.IsNullOrEmpty())
                                {
                                    toName_i = toValue;
                                }
                                message.To.Add(new MailAddress(toValue, toName_i));
                            }
                        }
                    }
                    else
                    {
                        for (var i = 1; i <= tos.Length - 1; i++)
                        {
                            var toValue = tos[i].Trim();
                            if (toValue.NotEmpty())
                            {
                                var toName_i = toValue;
                                message.To.Add(new MailAddress(toValue, toName_i));
                            }
                        }
                    }
                }

                if (ccAddress.NotEmpty())
                {
                    string[] ccsName = ccName.Split(';');
                    string[] ccs = ccAddress.Split(';');

                    if (ccsName.Length == ccs.Length)
                    {
                        for (var i = 0; i <= ccs.Length - 1; i++)
                        {
                            // CC starts at index 0 because no CC entry was added by the
                            // constructor; BCC below follows the same rules.
                            if (ccs[i].Trim().NotEmpty())
                            {
                                var ccName_i = ccsName[i].Trim();
                                if (ccName_i.IsNullOrEmpty())
                                {
                                    ccName_i = ccs[i].Trim();
                                }

                                message.CC.Add(new MailAddress(ccs[i].Trim(), ccName_i));
                            }
                        }
                    }
                }

                if (bccAddress.NotEmpty())
                {
                    string[] bccsName = bccName.Split(';');
                    string[] bccs = bccAddress.Split(';');

                    if (bccsName.Length == bccs.Length)
                    {
                        for (var i = 0; i <= bccs.Length - 1; i++)
                        {
                            if (bccs[i].Trim().NotEmpty())
                            {
                                var bccName_i = bccsName[i].Trim();
                                if (bccName_i.IsNullOrEmpty())
                                {
                                    bccName_i = bccs[i].Trim();
                                }

                                message.Bcc.Add(new MailAddress(bccs[i].Trim(), bccName_i));
                            }
                        }
                    }
                }

                #endregion

                // Disposing the client closes any pooled connection to the server once the send
                // returns.
                using (var smtp = new SmtpClient(emailServer, emailPort))
                {
                    if (isSsl)
                    {
                        smtp.EnableSsl = true;
                    }

                    // Credentials are set on every send, whatever the username and password are.
                    smtp.Credentials = new NetworkCredential(emailUserName, emailPassword);
                    // Blocks until the server accepts the message; SMTP and format errors surface
                    // here as exceptions to the caller.
                    smtp.Send(message);
                }
            }
        }

        /// <summary>
        /// Builds the message exactly as the synchronous list overload does, but sends through
        /// SmtpClient.SendAsync and reports the outcome as a bool: true when the completion
        /// callback sees no error and false otherwise, instead of throwing.
        /// </summary>
        public static async Task<bool> SendAsync
        (
            string emailServer,
            int emailPort,
            string emailUserName,
            string emailPassword,
            string emailDefaultName,
            string emailDefaultAddress,
            string fromName,
            string fromAddress,
            string toName,
            string toAddress,
            string ccName,
            string ccAddress,
            string bccName,
            string bccAddress,
            string subject,
            string body,
            bool isBodyHtml,
            bool isSsl,
            List<string> documentNameListPdf,
            List<Stream> memoryStreamListPdf
        )
        {
            if (fromAddress == null || fromAddress.IsNullOrEmpty())
            {
                fromAddress = emailDefaultAddress;
                fromName = emailDefaultName;
            }

            if (fromName == null || fromName.IsNullOrEmpty())
            {
                fromName = fromAddress;
            }

            if (toName == null || toName.IsNullOrEmpty())
            {
                toName = toAddress;
            }

            if (ccName == null || ccName.IsNullOrEmpty())
            {
                ccName = ccAddress;
            }

            if (bccName == null || bccName.IsNullOrEmpty())
            {
                bccName = bccAddress;
            }

            string[] tos = toAddress.Split(';');
            string[] tosName = toName.Split(';');

            string[] froms = fromAddress.Split(';');
            string[] fromsName = fromName.Split(';');

            var from = new MailAddress(froms[0].Trim(), fromsName[0].Trim());
            var to = new MailAddress(tos[0].Trim(), tosName[0].Trim());

            // The await happens inside this using block and the client's, so the message, its
            // attachments and the client stay alive until the send has finished.
            using (var message = new MailMessage(from, to))
            {
                if (froms[0].Trim() != emailDefaultAddress)
                {
                    message.Sender = new MailAddress(emailDefaultAddress, emailDefaultName);
                }

                message.IsBodyHtml = isBodyHtml;
                message.Subject = subject;
                message.Body = body;

                #region Adjuntos

                if (documentNameListPdf != null && documentNameListPdf.Count > 0 && memoryStreamListPdf != null && memoryStreamListPdf.Count > 0 && documentNameListPdf.Count == memoryStreamListPdf.Count)
                {
                    for (int i = 0; i <= memoryStreamListPdf.Count - 1; i++)
                    {
                        string documentNamePdf = documentNameListPdf[i];
                        Stream memoryStreamPdf = memoryStreamListPdf[i];

                        string mimeType = "application/pdf";
                        string extension = Path.GetExtension(documentNamePdf);
                        try
                        {
                            mimeType = MimeTypeMap.GetMimeType(extension);
                        }
                        catch (Exception)
                        {
                            mimeType = null;
                        }

                        var attachment = new Attachment(memoryStreamPdf, documentNamePdf, mimeType);
                        message.Attachments.Add(attachment);
                    }
                }

                #endregion

                #region Agregado de destinatarios, envios con copia y copia oculta

                if (tos.Any())
                {
                    if (tos.Length == tosName.Length)
                    {
                        for (var i = 1; i <= tos.Length - 1; i++)
                        {
                            var toValue = tos[i].Trim();
                            if (toValue.NotEmpty())
                            {
                                var toName_i = tosName[i].Trim();
                                if (toName_i.IsNullOrEmpty())
                                {
                                    toName_i = toValue;
                                }

                                message.To.Add(new MailAddress(toValue, toName_i));
                            }
                        }
                    }
                    else
                    {
                        for (var i = 1; i <= tos.Length - 1; i++)
                        {
                            var toValue = tos[i].Trim();
                            if (toValue.NotEmpty())
                            {
                                var toName_i = toValue;
                                message.To.Add(new MailAddress(toValue, toName_i));
                            }
                        }
                    }
                }

                if (ccAddress.NotEmpty())
                {
                    string[] ccsName = ccName.Split(';');
                    string[] ccs = ccAddress.Split(';');

                    if (ccsName.Length == ccs.Length)
                    {
                        for (var i = 0; i <= ccs.Length - 1; i++)
                        {
                            if (ccs[i].Trim().NotEmpty())
                            {
                                var ccName_i = ccsName[i].Trim();
                                if (ccName_i.IsNullOrEmpty())
                                {
                                    ccName_i = ccs[i].Trim();
                                }

                                message.CC.Add(new MailAddress(ccs[i].Trim(), ccName_i));
                            }
                        }
                    }
                }

                if (bccAddress.NotEmpty())
                {
                    string[] bccsName = bccName.Split(';');
                    string[] bccs = bccAddress.Split(';');

                    if (bccsName.Length == bccs.Length)
                    {
                        for (var i = 0; i <= bccs.Length - 1; i++)
                        {
                            if (bccs[i].Trim().NotEmpty())
                            {
                                var bccName_i = bccsName[i].Trim();
                                if (bccName_i.IsNullOrEmpty())
                                {
                                    bccName_i = bccs[i].Trim();
                                }

                                message.Bcc.Add(new MailAddress(bccs[i].Trim(), bccName_i));
                            }
                        }
                    }
                }

                #endregion

                using (var client = new SmtpClient(emailServer, emailPort))
                {
                    if (isSsl)
                    {
                        client.EnableSsl = true;
                    }

                    // Every SmtpClient is created here per call, so the handler attached next
                    // belongs only to this send.
                    client.Credentials = new NetworkCredential(emailUserName, emailPassword);

                    // attach the event handler
                    client.SendCompleted += SendCompletedCallback;

                    // create a unique user token to be passed in as the second parameter
                    // to the SendAsync method. the call to SendCompleted will include the
                    // user token so it can be used to indentify the call and hold its result;
                    // this method resumes on its own thread, not inside the callback
                    var userState = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

                    // The try/finally keeps the handler detached even if SendAsync throws at once,
                    // for example when the message is invalid.
                    try
                    {
                        #region Envio asincronico

                        // sending message
                        client.SendAsync(message, userState);
                        // This waits until the completion callback completes this call's own
                        // token, so a send running at the same time cannot change it.
                        var isSuccess = await userState.Task;

                        #endregion

                        return isSuccess;
                    }
                    finally
                    {
                        // Detaching before the client is disposed leaves no reference from the
                        // client to the static handler.
                        client.SendCompleted -= SendCompletedCallback;
                    }
                }
            }
        }

        /// <summary> Always call this method after sending an e-mail.
        /// </summary>
        private static void SendCompletedCallback(object sender, AsyncCompletedEventArgs e)
        {
            // get the unique identifier for this asynchronous operation
            var userState = (TaskCompletionSource<bool>)e.UserState;
            // This runs when the send finishes. The token is completed last, after m_error,
            // because SendAsync goes on as soon as the token is completed.
            m_canceled = e.Cancelled;

            // Cancelled and Error are read independently, so a cancelled send with no Error still
            // completes the task with true; the cancellation shows only in m_canceled.
            if (e.Error != null)
            {
                // ToString keeps the exception type, message and stack trace in the stored text.
                m_error = e.Error.ToString();
            }

            // The bool handed to the awaiting SendAsync is just whether Error is null.
            userState.SetResult(e.Error == null);
        }

        /// <summary>
        /// Send variant for raw recipient strings: it checks the account arguments, requires a
        /// complete attachment trio or none, cleans each list with FilterEmailNames and
        /// FilterEmailAddresses, and rethrows bad addresses as FormatException naming the field and
        /// the value.
        /// </summary>
        public static void Send(
            string emailServer,
            int emailPort,
            string emailUserName,
            string emailPassword,
            string emailDefaultName,
            string emailDefaultAddress,
            string fromAddress,
            string toAddress,
            string ccAddress,
            string bccAddress,
            string subject,
            string body,
            bool isBodyHtml,
            string documentName,
            MemoryStream memoryStream,
            string mediaType,
            bool isSsl
            )
        {
            // Each required account argument throws ArgumentException with the parameter name set,
            // before any network work is done.
            if (emailServer == null)
                throw new ArgumentException(null, "emailServer");

            if (emailUserName == null)
                throw new ArgumentException(null, "emailUserName");

            if (emailPassword == null)
                throw new ArgumentException(null, "emailPassword");

            if (emailDefaultName == null)
                throw new ArgumentException(null, "emailDefaultName");

            if (emailDefaultAddress == null)
                throw new ArgumentException(null, "emailDefaultAddress");

            // Only null is rejected here; an empty To is let through.
            if (toAddress == null)
                throw new ArgumentException("to");

            // Document name, stream and media type go together. If any of them is given, the first
            // missing one in that order throws; if none is given, no attachment is added.
            if (documentName != null || memoryStream != null || mediaType != null)
            {
                if (documentName == null || memoryStream == null || mediaType == null)
                {
                    if (documentName == null)
                        throw new ArgumentException(null, "documentName");

                    if (memoryStream == null)
                        throw new ArgumentException(null, "memoryStream");

                    if (mediaType == null)
                        throw new ArgumentException(null, "mediaType");
                }
            }


            string filteredFromName;
            string filteredToName = null;
            string filteredCcName = null;
            string filteredBccName = null;

            // An empty From takes the default address and name without filtering; otherwise name
            // and address are both derived from the same raw string.
            if (fromAddress == null || fromAddress.IsNullOrEmpty())
            {
                fromAddress = emailDefaultAddress;
                filteredFromName = emailDefaultName;
            }
            else
            {
                // Names are computed before fromAddress is overwritten, because both filters must
                // read the original "Name <address>" text.
                filteredFromName = FilterEmailNames(fromAddress);
                fromAddress = FilterEmailAddresses(fromAddress);
            }

            if (toAddress != null && toAddress.NotEmpty())
            {
                filteredToName = FilterEmailNames(toAddress);
                toAddress = FilterEmailAddresses(toAddress);
            }

            if (ccAddress != null && ccAddress.NotEmpty())
            {
                filteredCcName = FilterEmailNames(ccAddress);
                ccAddress = FilterEmailAddresses(ccAddress);
            }

            if (bccAddress != null && bccAddress.NotEmpty())
            {
                filteredBccName = FilterEmailNames(bccAddress);
                bccAddress = FilterEmailAddresses(bccAddress);
            }

            // The filtered strings end with ';', so each split array ends with an empty element
            // that the loops below skip.
            string[] froms = fromAddress?.Split(';');
            string[] fromsName = fromAddress != null ? filteredFromName.Split(';') : null;

            string[] tos = toAddress?.Split(';');
            string[] tosName = toAddress == null ? null : filteredToName?.Split(';');

            string[] ccs = ccAddress?.Split(';');
            string[] ccsName = ccAddress == null ? null : filteredCcName?.Split(';');

            string[] bccs = bccAddress?.Split(';');
            string[] bccsName = bccAddress == null ? null : filteredBccName?.Split(';');

            // If a filter returned null because every entry was blank, the matching array is null
            // and nothing is sent, with no exception.
            if (froms != null && tos != null)
            {
                MailAddress from;
                MailAddress to;
                try
                {
                    from = new MailAddress(froms[0].Trim(), fromsName[0].Trim());
                }
                catch (FormatException ex)
                {
                    // The original FormatException stays as the inner exception, and the new
                    // message adds the rejected address and name.
                    throw new FormatException(string.Format("Invalid FROM address: {0} ({1})\r\n\r\n {2}", froms[0].Trim(), fromsName[0].Trim(), ex.Message), ex);
                }

                try
                {
                    to = new MailAddress(tos[0].Trim(), tosName[0].Trim());
                }
                catch (FormatException ex)
                {
                    throw new FormatException(string.Format("Invalid TO address: {0} ({1})\r\n\r\n{2}", tos[0].Trim(), tosName[0].Trim(), ex.Message), ex);
                }

                using (MailMessage message = new MailMessage(from, to))
                {
                    // As in the other overloads, Sender becomes the default account when the first
                    // From differs from it; a malformed default is reported as an invalid SENDER.
                    if (froms[0].Trim() != emailDefaultAddress)
                    {
                        try
                        {
                            message.Sender = new MailAddress(emailDefaultAddress, emailDefaultName);
                        }
                        catch (FormatException ex)
                        {
                            throw new FormatException(string.Format("Invalid SENDER address: {0} ({1})\r\n\r\n{2}", emailDefaultAddress, emailDefaultName, ex.Message), ex);
                        }
                    }

                    if (tos.Any())
                    {
                        // With filtered lists the name and address counts always match, because
                        // both filters skip the same blank entries; the else branch covers the
                        // count mismatch.
                        if (tos.Length == tosName.Length)
                        {
                            for (var i = 1; i <= tos.Length - 1; i++)
                            {
                                var toValue = tos[i].Trim();
                                if (toValue.NotEmpty())
                                {
                                    var toName_i = tosName[i].Trim();
                                    if (toName_i.IsNullOrEmpty())
                                    {
                                        toName_i = toValue;
                                    }

                                    try
                                    {
                                        message.To.Add(new MailAddress(toValue, toName_i));
                                    }
                                    catch (FormatException ex)
                                    {
                                        throw new FormatException(string.Format("Invalid TO address: {0} ({1})\r\n\r\n{2}", toValue, toName_i, ex.Message), ex);
                                    }
                                }
                            }
                        }
                        else
                        {
                            for (var i = 1; i <= tos.Length - 1; i++)
                            {
                                var toValue = tos[i].Trim();
                                if (toValue.NotEmpty())
                                {
                                    var toName_i = toValue;
                                    try
                                    {
                                        message.To.Add(new MailAddress(toValue, toName_i));
                                    }
                                    catch (FormatException ex)
                                    {
                                        throw new FormatException(string.Format("Invalid TO address: {0} ({1})\r\n\r\n{2}", toValue, toName_i, ex.Message), ex);
                                    }
                                }
                            }
                        }
                    }

                    // Both conditions are joined with &&, so a count mismatch skips every CC
                    // entry; the BCC block below uses the same rule.
                    if (ccAddress.NotEmpty() && ccsName.Length == ccs.Length)
                    {
                        for (var i = 0; i <= ccs.Length - 1; i++)
                        {
                            if (ccs[i].Trim().NotEmpty())
                            {
                                var ccName_i = ccsName[i].Trim();
                                if (ccName_i.IsNullOrEmpty())
                                {
                                    ccName_i = ccs[i].Trim();
                                }

                                try
                                {
                                    message.CC.Add(new MailAddress(ccs[i].Trim(), ccName_i));
                                }
                                catch (FormatException ex)
                                {
                                    throw new FormatException(string.Format("Invalid CC address: {0} ({1})\r\n                      \r\n{2}", ccs[i].Trim(), ccName_i, ex.Message), ex);
                                }
                            }
                        }
                    }

                    if (bccAddress.NotEmpty() && bccsName.Length == bccs.Length)
                    {
                        for (var i = 0; i <= bccs.Length - 1; i++)
                        {
                            if (bccs[i].Trim().NotEmpty())
                            {
                                var bccName_i = bccsName[i].Trim();
                                if (bccName_i.IsNullOrEmpty())
                                {
                                    bccName_i = bccs[i].Trim();
                                }

                                try
                                {
                                    message.Bcc.Add(new MailAddress(bccs[i].Trim(), bccName_i));
                                }
                                catch (FormatException ex)
                                {
                                    throw new FormatException(string.Format("Invalid BCC address: {0} ({1})\r\n\r\n{2}", bccs[i].Trim(), bccName_i, ex.Message), ex);
                                }
                            }
                        }
                    }

                    message.Subject = subject;
                    message.Body = body;
                    // The earlier check guarantees all three are set or none, so this adds the
                    // attachment only in the complete case, using the caller's media type as
                    // given.
                    if (documentName != null && memoryStream != null && mediaType != null)
                    {
                        Attachment attachment = new Attachment(memoryStream, documentName, mediaType);
                        message.Attachments.Add(attachment);
                    }

                    message.IsBodyHtml = isBodyHtml;

                    // A using declaration: the client is disposed when the enclosing message block
                    // ends, which is after Send has returned.
                    using var client = new SmtpClient(emailServer, emailPort);
                    if (isSsl)
                    {
                        client.EnableSsl = true;
                    }

                    client.Credentials = new NetworkCredential(emailUserName, emailPassword);
                    client.Send(message);
                }
            }
        }

        /// <summary>
        /// Sends a plain-text test message from the default account to itself, so a successful
        /// return shows that the server, port, SSL flag and credentials work together.
        /// </summary>
        public static void Send(string applicationName, string emailServer, int emailPort, string emailUserName, string emailPassword, string emailDefaultName, string emailDefaultAddress, bool isSsl)
        {
            MailAddress from = new MailAddress(emailDefaultAddress, emailDefaultName);
            MailAddress to = new MailAddress(emailDefaultAddress, emailDefaultName);

            using (MailMessage message = new MailMessage(from, to))
            {
                message.IsBodyHtml = false;
                // The application name appears in both subject and body, which lets the recipient
                // tell which program sent the test.
                message.Subject = string.Format("{0} SMTP Test Message", applicationName);
                message.Body = string.Format("This is an e-mail message sent automatically by the {0} software while testing the settings for your account.", applicationName);

                using var client = new SmtpClient(emailServer, emailPort);
                if (isSsl)
                {
                    client.EnableSsl = true;
                }

                client.Credentials = new NetworkCredential(emailUserName, emailPassword);
                client.Send(message);
            }
        }

        /// <summary>
        /// Turns a raw ',' or ';' separated list into "addr1; addr2;" form, taking for "Name
        /// &lt;addr&gt;" entries only the part between '&lt;' and the final character. Returns null
        /// when no entry is non-empty after trimming.
        /// </summary>
        private static string FilterEmailAddresses(string list)
        {
            string result = null;
            if (list.IndexOf(",") > -1)
                list = list.Replace(",", ";");
            string[] items = list.Split(';');
            for (int i = 0, loopTo = items.Length - 1; i <= loopTo; i++)
            {
                string item = items[i];
                item = item.Trim();
                if (item.NotEmpty())
                {
                    string address;
                    if (item.IndexOf("<") > -1) // quando manda la mail a google, nn ce la fa con questa formattazionde <>. Ne metto solo il valore
                    {
                        int idx = item.IndexOf("<");
                        // The part after the first '<' is kept minus its last character, assuming
                        // that character is '>': "Ann <a@x>" has '<' at 4 and length 9, giving
                        // Substring(5, 3) = "a@x".
                        address = item.Substring(idx + 1, item.Length - (idx + 1) - 1);
                    }
                    else
                        address = item;

                    if (address != null)
                    {
                        // The first entry is written as "x;" and later ones as " y;", so the
                        // result always ends in ';'.
                        if (result == null)
                            result = string.Format("{0};", address);
                        else
                            result += string.Format(" {0};", address);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Companion of FilterEmailAddresses over the same input: for each non-empty entry it keeps
        /// the trimmed text before '&lt;', or the whole entry when there is no '&lt;'. The name
        /// list therefore lines up one-to-one with the address list.
        /// </summary>
        private static string FilterEmailNames(string list)
        {
            string result = null;
            if (list.IndexOf(",") > -1)
                list = list.Replace(",", ";");
            string[] items = list.Split(';');
            for (int i = 0, loopTo = items.Length - 1; i <= loopTo; i++)
            {
                string item = items[i];
                item = item.Trim();
                if (item.NotEmpty())
                {
                    string name;
                    if (item.IndexOf("<") > -1)
                    {
                        int idx = item.IndexOf("<");
                        name = item.Substring(0, idx).Trim();
                    }
                    else
                        name = item;

                    if (name != null)
                    {
                        if (result == null)
                            result = string.Format("{0};", name);
                        else
                            result += string.Format(" {0};", name);
                    }
                }
            }

            // Null when the list held only separators or blanks, which matches the null returned
            // by FilterEmailAddresses for the same input.
            return result;
        }
    }
}
