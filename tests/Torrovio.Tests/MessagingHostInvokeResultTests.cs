using Torrovio.Remoting.InvokeStructs;
using Torrovio.Web.MessagingHost;
using Xunit;

namespace Torrovio.Tests
{
    public class MessagingHostInvokeResultTests
    {
        private static FastInvokeMessage Process(string invokeResultJson)
        {
            var message = new FastInvokeMessage(7, default(MessageType));
            JSONHelper.ProcessInvokeResult(invokeResultJson, ref message);
            return message;
        }

        [Fact]
        public void ExtensionAnswerBecomesTheInvokeReturnValue()
        {
            // a JSON integer is an int up to int.MaxValue, a long beyond it
            var small = Process("{\"operationResult\":0,\"invokeResult\":42}");
            Assert.Equal(OperationResult.Success, small.OperationResult);
            Assert.Equal(42, small.ReturnValue.GetValue(false));

            var large = Process("{\"operationResult\":0,\"invokeResult\":4294967296}");
            Assert.Equal(4294967296L, large.ReturnValue.GetValue(false));
        }

        [Fact]
        public void FailedOrIncompleteAnswersBecomeErrors()
        {
            var thrown = Process("{\"operationResult\":1,\"exceptionMessage\":\"no such element\"}");
            Assert.Equal(OperationResult.NonExceptionError, thrown.OperationResult);
            Assert.Equal("no such element", thrown.ErrorMessage);

            Assert.Equal("Property 'invokeResult' not found for success operation result",
                Process("{\"operationResult\":0}").ErrorMessage);
            Assert.Equal("invoke result JSON is null or empty string", Process("").ErrorMessage);
        }
    }
}
