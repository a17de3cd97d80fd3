/*
 * Checks that CmdLineArguments parses a value switch, a flag switch and a leftover argument from
 * one argument array.
 */
using RWSignTool;
using Xunit;

namespace Tests.RWSignTool
{
    public class CmdLineArgumentsTests
    {
        [Fact]
        public void ParsesValueSwitchFlagAndRemainingArgument()
        {
            var arguments = new CmdLineArguments();
            arguments.AddSwitch("certfile:");
            arguments.AddSwitch("debug");
            // The trailing colon on certfile makes it take the next argument, and the quotes
            // around that argument are stripped.
            arguments.Parse(new[] { "-certfile", "\"my cert.pfx\"", "/debug", "file.xml" });

            Assert.Equal("my cert.pfx", arguments["certfile"]);
            Assert.Equal("true", arguments["debug"]);
            Assert.False(arguments.ParameterIsSet("other"));
            Assert.Equal(new[] { "file.xml" }, arguments.RemainingArgs);
        }
    }
}
