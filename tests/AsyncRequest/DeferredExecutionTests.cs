/*
 * Checks the deferral helper: calls passed to Deferr inside a Protect section are held until a
 * section ends, then run in the order queued with true, while outside any section they run at once
 * with false. Each section raises its begin and end events, with IsDeferred true for a nested
 * section, even when its body throws.
 */
using System;
using System.Collections.Generic;
using Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.Utilities.DeferredExecution;
using Xunit;
using Deferral = Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.Utilities.DeferredExecution.DeferredExecution;

namespace Ncm.Utilities.Tests.AsyncRequest
{
    public class DeferredExecutionTests
    {
        [Fact]
        public void J4_DeferredCallsRunAtTheEndOfTheSectionInOrderAndAtOnceOutside()
        {
            var log = new List<string>();
            var deferral = new Deferral();
            deferral.OnProtectionBegin = (s, e) => log.Add("begin nested=" + e.IsDeferred);
            deferral.OnProtectionEnd = (s, e) => log.Add("end nested=" + e.IsDeferred);

            deferral.Protect(() =>
            {
                deferral.Deferr(b => log.Add("first deferred=" + b));
                deferral.Protect(() => log.Add("inner"));
                deferral.Deferr(b => log.Add("second deferred=" + b));
                log.Add("body");
            });
            deferral.Deferr(b => log.Add("outside deferred=" + b));

            // The first call, queued before the inner section began, already runs when that inner
            // section ends, before its end event; the second waits for the outer end.
            Assert.Equal(new[]
            {
                "begin nested=False",
                "begin nested=True", "inner", "first deferred=True", "end nested=True",
                "body", "second deferred=True", "end nested=False",
                "outside deferred=False"
            }, log);
        }

        [Fact]
        public void J4_ASectionThatThrowsStillEnds()
        {
            var log = new List<string>();
            var deferral = new Deferral();
            deferral.OnProtectionEnd = (s, e) => log.Add("end");

            // The exception leaves Protect, but the end event still fires and the section is
            // closed, since the next Deferr runs at once with false.
            Assert.Throws<InvalidOperationException>(() => deferral.Protect(() => { throw new InvalidOperationException(); }));
            deferral.Deferr(b => log.Add("after deferred=" + b));

            Assert.Equal(new[] { "end", "after deferred=False" }, log);
        }
    }
}
