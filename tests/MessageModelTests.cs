/*
 * Checks the message types directly in this process, without a broker. It covers how a release
 * builds its error text from a response, what the response copy constructor keeps, how a
 * parameter's integer reads as a boolean, and how the static configuration treats unset values.
 */
using System;
using Xunit;
using ZalveNo.RabbitMQ;

namespace ZalveNo.Tests
{
    /// <summary>
    /// The rules of the message model under src/RabbitMQ.
    /// </summary>
    public class MessageModelTests
    {
        [Fact]
        public void ReleaseFromResponseJoinsErrorMessageAndText()
        {
            // The error message and the text are joined with "; RT: ". With either one null, the
            // other stands alone, and the text keeps its "RT: " prefix.
            Assert.Equal("x; RT: y", Release("x", "y").ReleaseErrorMessage);
            Assert.Equal("RT: y", Release(null, "y").ReleaseErrorMessage);
            Assert.Equal("x", Release("x", null).ReleaseErrorMessage);
        }

        [Fact]
        public void CopiedResponseKeepsRestartFlag()
        {
            var response = new WelbelioWorkflowTaskResponse() { ResponseSystemErrorIsRestartingProcess = false };

            Assert.False(new WelbelioWorkflowTaskResponse(response).ResponseSystemErrorIsRestartingProcess);
        }

        [Fact]
        public void ValueBooleanIsTrueOnlyForOne()
        {
            Assert.True(new WelbelioWorkflowProcessParameter() { ValueInteger = 1 }.ValueBoolean);
            Assert.False(new WelbelioWorkflowProcessParameter() { ValueInteger = 2 }.ValueBoolean);
            Assert.Null(new WelbelioWorkflowProcessParameter().ValueBoolean);
        }

        [Fact]
        public void ConfigurationRefusesUnsetSettingAndDefaultsPort()
        {
            // These assignments change static settings shared by every test running in this
            // process.
            RabbitMqConfiguration.HostName = null;
            RabbitMqConfiguration.Port = 0;

            Assert.Equal("Nie podano HostName", Assert.Throws<Exception>(() => RabbitMqConfiguration.HostName).Message);
            // A port of 0 reads back as 5672, the usual AMQP port.
            Assert.Equal(5672, RabbitMqConfiguration.Port);
        }

        private static WelbelioWorkflowTaskRelease Release(string errorMessage, string text)
        {
            return new WelbelioWorkflowTaskRelease(new WelbelioWorkflowTaskResponse()
            {
                ResponseErrorMessage = errorMessage,
                ResponseText = text,
            });
        }
    }
}
