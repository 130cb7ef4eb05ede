using System.IO;
using System.Linq;
using MideZa.Connectors.Model.Citrix.StoreFront.Entities;
using MideZa.Connectors.Model.Citrix.StoreFront.Helpers;
using MideZa.Connectors.Services.Errors;
using MideZa.Connectors.Services.Errors.Helpers;
using MideZa.Connectors.Services.Logging;
using Xunit;

namespace MideZa.Connectors.Tests
{
    /// <summary>
    /// How the StoreFront connector reads the store's replies, beyond what the stand-in sends.
    /// </summary>
    public class DataParserTests
    {
        private readonly ErrorHandler _errorHandler;
        private readonly DataParser _parser;

        public DataParserTests()
        {
            var logger = new Logger(TextWriter.Null);
            _errorHandler = new ErrorHandler(logger);
            _parser = new DataParser(_errorHandler, logger);
        }

        /// <summary>
        /// Errors keeps every code recorded during one test, so only its last entry belongs to the
        /// parse just tried.
        /// </summary>
        private void AssertError(ResultCode expected, System.Action parse)
        {
            Assert.Throws<InternalExecutionException>(parse);
            Assert.Equal(expected, _errorHandler.Errors.Last());
        }

        [Fact]
        public void AuthHeaderKeepsQuotedCommasAndNeedsEveryKey()
        {
            // A quoted value keeps its comma, as "Store, main" shows, and an unquoted value such
            // as t is read up to the next comma.
            var header = _parser.ParseAuthHeader("CitrixAuth realm=\"Store, main\", reqtokentemplate=t, locations=\"http://h/token\", serviceroot-hint=\"http://h/\"");

            Assert.Equal("Store, main", header.Realm);
            Assert.Equal("t", header.ReqTokenTemplate);
            Assert.Equal("http://h/token", header.Location);

            // The first header lacks reqtokentemplate and serviceroot-hint, which gives a store
            // data error; a scheme other than CitrixAuth gives a format error.
            AssertError(ResultCode.StoreDataError, () => _parser.ParseAuthHeader("CitrixAuth realm=Store, locations=http://h/token"));
            AssertError(ResultCode.BadFormat, () => _parser.ParseAuthHeader("Basic realm=Store"));
        }

        [Fact]
        public void LaunchReplyStatuses()
        {
            const string launch = "<launch xmlns=\"http://citrix.com/delivery-services/1-0/launch\" status=\"{0}\"><result>{1}</result></launch>";

            // "Retry" is matched although it is capitalized, and an after value that is not a
            // number, such as "soon", gives a timeout of 0 rather than an error.
            var retry = _parser.ParseICA(string.Format(launch, "Retry", "<retry><url>http://h/again</url><after>soon</after></retry>"));
            Assert.Equal(IcaStatus.Retry, retry.Status);
            Assert.Equal("http://h/again", retry.RetryUrl);
            Assert.Equal(0, retry.RetryTimeout);

            Assert.Equal(IcaStatus.Failure, _parser.ParseICA(string.Format(launch, "failure", "")).Status);
            // A retry without its url and a bare success element with no result are store data
            // errors; text that is not XML is a format error.
            AssertError(ResultCode.StoreDataError, () => _parser.ParseICA(string.Format(launch, "retry", "<retry><after>1</after></retry>")));
            AssertError(ResultCode.StoreDataError, () => _parser.ParseICA("<launch status=\"success\" />"));
            AssertError(ResultCode.BadFormat, () => _parser.ParseICA("not xml"));
        }

        [Fact]
        public void TokenReplyWithoutDeclarationIsRead()
        {
            var token = _parser.ParseToken("<requesttokenresponse xmlns=\"http://citrix.com/delivery-services/1-0/auth/requesttokenresponse\">" +
                "<for-service>Store</for-service><token>t1</token></requesttokenresponse>");

            Assert.Equal(new[] { "Store", "t1" }, new[] { token.Service, token.Token });
        }

        [Fact]
        public void ResourcesWithoutLaunchAddressAreDropped()
        {
            var resources = _parser.ParseResources("<resources><resource><id>a</id><title>A</title></resource>" +
                "<resource><id>b</id><title>B</title><launchica>http://h/b</launchica></resource></resources>");

            // Only b has a launchica element, and Single also fails if a was kept.
            Assert.Equal("b", resources.Single().ID);
        }

        [Fact]
        public void FormsKeepTheKnownCredentialsAndThePostBack()
        {
            var form = _parser.ParseForms("<AuthenticateResponse xmlns=\"http://citrix.com/authentication/response/1\">" +
                "<StateContext>s1</StateContext><AuthenticationRequirements><PostBack>/p</PostBack><Requirements>" +
                "<Requirement><Credential><ID>Username</ID></Credential><Input><Text><InitialValue>me</InitialValue></Text></Input></Requirement>" +
                "<Requirement><Credential><ID>otp</ID></Credential><Input><Text><InitialValue>1</InitialValue></Text></Input></Requirement>" +
                "</Requirements></AuthenticationRequirements></AuthenticateResponse>");

            // The unknown otp credential is left out. The order is the state context, then the
            // postback, then the credentials.
            Assert.Equal(new[] { "StateContext=s1", "PostBack=/p", "Username=me" }, form.Select(x => x.Key + "=" + x.Value));
        }
    }
}
