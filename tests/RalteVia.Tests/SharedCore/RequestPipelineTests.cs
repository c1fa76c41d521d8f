/*
 * Checks the request pipeline from two sides. The first request records each step it runs. The
 * second has a base class that refuses to run on a core that is not registered. The second test
 * runs requests through TestCore, whose Registered flag can be flipped between calls, so the same
 * core first refuses and then allows.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using SharedCore.Exceptions;
using SharedCore.Request;
using SharedCore.Response;
using Xunit;

namespace RalteVia.Tests.SharedCore
{
    public class RequestPipelineTests
    {
        /// <summary>
        /// Appends a step name each time a hook runs, so the order of the list is the order in
        /// which the base class called them.
        /// </summary>
        private sealed class RecordingRequest : AbstractRequest<GenericResponse>
        {
            public List<string> Steps { get; } = new List<string>();
            public bool FailPreconditions { get; set; }

            protected override Task VerifyPreconditions()
            {
                Steps.Add("preconditions");
                // The test relies on this throw to show that a failed precondition keeps
                // ProcessRequest from running.
                if (FailPreconditions)
                {
                    throw new SharedCoreException(SharedCoreErrorCode.NotAllowed);
                }
                return Task.CompletedTask;
            }

            protected override Task<GenericResponse> ProcessRequest()
            {
                Steps.Add("process");
                return Task.FromResult(new GenericResponse());
            }
        }

        /// <summary>
        /// Has no check of its own, so the refusal on an unregistered core has to come from the
        /// base class; Processed shows whether ProcessRequest was reached.
        /// </summary>
        private sealed class LicensedRequest : AbstractActivatedLicenseRequest<GenericResponse, global::SharedCore.ISharedCore>
        {
            public bool Processed { get; private set; }

            protected override Task<GenericResponse> ProcessRequest()
            {
                Processed = true;
                return Task.FromResult(new GenericResponse());
            }
        }

        [Fact]
        public async Task PreconditionsRunBeforeProcessingAndAFailureStopsIt()
        {
            var request = new RecordingRequest();
            await request.Process();
            Assert.Equal(new[] { "preconditions", "process" }, request.Steps);

            var refused = new RecordingRequest { FailPreconditions = true };
            await Assert.ThrowsAsync<SharedCoreException>(() => refused.Process());
            // A single recorded step means the exception stopped the pipeline before "process".
            Assert.Equal(new[] { "preconditions" }, refused.Steps);
        }

        [Fact]
        public async Task AnUnregisteredDeviceIsRefusedWithDockerCoreNotActivated()
        {
            using var folder = new TempFolder();
            var core = new TestCore(folder.File("contents.db3"), registered: false);

            var request = new LicensedRequest();
            var error = await Assert.ThrowsAsync<SharedCoreException>(() => core.ProcessRequest<LicensedRequest, GenericResponse>(request));
            Assert.Equal(SharedCoreErrorCode.DockerCoreNotActivated, error.GetEnumErrorCode());
            Assert.False(request.Processed);

            core.Registered = true;
            // A new request, so Processed starts false and its true value can come only from this
            // second run.
            var allowed = new LicensedRequest();
            await core.ProcessRequest<LicensedRequest, GenericResponse>(allowed);
            Assert.True(allowed.Processed);
        }
    }
}
