/*
 * Checks that six exception types can be caught as MelradexBaseException and keep the message and
 * inner exception they were given. It also checks that MelradexProxyException keeps a supplied
 * error code and reports zero when it is given none.
 */
using System;
using Melradex.Shared.MelradexException;
using Xunit;

namespace Melradex.Tests
{
    public class ExceptionTests
    {
        [Fact]
        public void EachExceptionIsCaughtAsMelradexBaseExceptionWithItsMessageAndCause()
        {
            var cause = new InvalidOperationException();
            // Every maker shares one (message, cause) signature, and its return type already
            // requires each exception to be a MelradexBaseException.
            Func<string, Exception, MelradexBaseException>[] makers =
            {
                (m, c) => new AccessRightsException(m, c),
                (m, c) => new MelradexProxyException(m, c),
                (m, c) => new MelradexRuntimeException(m, c),
                (m, c) => new ReflectionException(m, c),
                (m, c) => new SerializeException(m, c),
                (m, c) => new TranslationException(m, c)
            };

            foreach (var make in makers)
            {
                try
                {
                    // Throwing and catching through the base type checks that Message and
                    // InnerException set by each constructor survive a real throw.
                    throw make("failed", cause);
                }
                catch (MelradexBaseException caught)
                {
                    Assert.Equal("failed", caught.Message);
                    // Assert.Same compares references, so the cause must be the very instance that
                    // was passed in, not a copy or a wrapper.
                    Assert.Same(cause, caught.InnerException);
                }
            }
        }

        [Fact]
        public void ProxyExceptionKeepsItsErrorCodeOrZero()
        {
            Assert.Equal(42, new MelradexProxyException("failed", 42).ErrorCode);
            Assert.Equal(7, new MelradexProxyException("failed", new Exception(), 7).ErrorCode);
            // Constructors that take no code argument are expected to leave ErrorCode at 0, with
            // or without an inner exception.
            Assert.Equal(0, new MelradexProxyException("failed").ErrorCode);
            Assert.Equal(0, new MelradexProxyException("failed", new Exception()).ErrorCode);
        }
    }
}
