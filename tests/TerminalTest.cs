/*
 * Base for tests that drive a terminal. It opens a library context, links it over TCP to a local
 * terminal and sets how terminal requests are handled, then cleans up on dispose. Its helpers wrap
 * the library's status-returning readers so that a failed read fails the test and the value is
 * returned directly. Transactions run through Run, while Accepted also asserts the result is
 * accepted and returns the transaction number. OnSecondApplication switches request handling to
 * all requests while the transaction runs and restores it afterwards.
 */
using System;
using System.Text;
using EcrLibrary;
using Xunit;

namespace EcrLibrary.Tests
{
    /// <summary>
    /// Each test gets a new terminal context, linked to this machine, with requests handled as set.
    /// </summary>
    public abstract class TerminalTest : IDisposable
    {
        protected TerminalTest(ecr_HandlingTerminalRequestsMode mode = ecr_HandlingTerminalRequestsMode.REQUESTS_HANDLE_NONE)
        {
            // Initialize has to come before the link and handling mode are set, since those
            // settings apply to the context it creates.
            Assert.Equal(ecr_status.ECR_OK, EcrLib.initialize());
            Assert.Equal(ecr_status.ECR_OK, EcrLib.setTcpIpLink("127.0.0.1", 3000, 1000));
            Assert.Equal(ecr_status.ECR_OK, EcrLib.setHandleTerminalRequests(mode));
        }

        public virtual void Dispose()
        {
            EcrLib.cleanup();
        }

        /// <summary>
        /// Gives the reader a builder with 1024 characters of capacity; longer text is not handled
        /// here.
        /// </summary>
        protected static string Read(Func<StringBuilder, ecr_status> reader)
        {
            var text = new StringBuilder(1024);
            Assert.Equal(ecr_status.ECR_OK, reader(text));
            return text.ToString();
        }

        /// <summary>
        /// Lets the library's out-parameter readers be passed as method groups, so Out can infer T
        /// from them.
        /// </summary>
        protected delegate ecr_status OutReader<T>(out T value);

        protected static T Out<T>(OutReader<T> reader)
        {
            T value;
            Assert.Equal(ecr_status.ECR_OK, reader(out value));
            return value;
        }

        /// <summary>
        /// Reads the tag into 256 bytes and decodes only the len bytes written, as UTF-8.
        /// </summary>
        protected static string Tag(TlvTag tag)
        {
            byte[] buffer = new byte[256];
            uint len;
            Assert.Equal(ecr_status.ECR_OK, EcrLib.readTag(tag, buffer, out len));
            return Encoding.UTF8.GetString(buffer, 0, (int)len);
        }

        /// <summary>
        /// The type is set first and the amount only when one is given. The start status is
        /// returned without an assertion so that tests can expect a failure.
        /// </summary>
        protected static ecr_status Run(ecr_transactionType type, string amount = null)
        {
            Assert.Equal(ecr_status.ECR_OK, EcrLib.setTransactionType(type));
            if (amount != null)
                Assert.Equal(ecr_status.ECR_OK, EcrLib.setTransactionAmount(amount));
            return EcrLib.startTransaction();
        }

        /// <summary>Runs an accepted transaction and returns its number.</summary>
        protected static string Accepted(ecr_transactionType type, string amount = null)
        {
            Assert.Equal(ecr_status.ECR_OK, Run(type, amount));
            Assert.Equal(ecr_transactionResult.RESULT_TRANS_ACCEPTED, Result());
            return Read(EcrLib.readTransactionNumber);
        }

        static readonly Callbacks.SelectionRequest secondApplication = (string[] choices, uint n, out uint choice, string text) =>
        {
            // Always picks choice 1, which is the second entry of the list if the index counts
            // from zero.
            choice = 1;
            return true;
        };

        /// <summary>Runs an accepted transaction on the card's second application (signature).</summary>
        protected static string OnSecondApplication(ecr_transactionType type, string amount)
        {
            Callbacks.cb_setSelectionRequest(secondApplication);
            // The selection callback is only consulted when requests are handled, so handling is
            // switched to all requests here. In finally it is set back to none, not to the mode
            // given to the constructor, and the callback is removed.
            EcrLib.setHandleTerminalRequests(ecr_HandlingTerminalRequestsMode.REQUESTS_HANDLE_ALL);
            try
            {
                return Accepted(type, amount);
            }
            finally
            {
                EcrLib.setHandleTerminalRequests(ecr_HandlingTerminalRequestsMode.REQUESTS_HANDLE_NONE);
                Callbacks.cb_setSelectionRequest(null);
            }
        }

        protected static ecr_transactionResult Result()
        {
            ecr_transactionResult result;
            Assert.Equal(ecr_status.ECR_OK, EcrLib.readTransactionResult(out result));
            return result;
        }
    }
}
