/*
 * Checks the module's start-up wiring and its feature pipeline. A call to the events endpoint is
 * made before event services are resolved from the container, and event names are sorted before
 * they are compared with the fixed list. The pipeline test drives a slow behavior and a feature
 * that write to one shared step list, so the order of the entries shows that each behavior step is
 * awaited before the next runs and where a failure stops the run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GovernMetadata.BLL.V1.Infrastructure.EventPublishing;
using GovernMetadata.BLL.V1.Infrastructure.FeatureHandling;
using Meldevia365.BLL.IoC;
using Xunit;

namespace GovernMetadata.Tests
{
    public class ModuleStartTests
    {
        private static readonly string[] EventNames = { "ItemCreatedEvent", "ItemDeletedEvent", "ItemUpdatedEvent" };

        [Fact]
        public void Start_registers_the_event_services_and_fills_the_event_store()
        {
            // A request is made first so the module has started before the container is asked for
            // its services.
            Api.Get("events");

            Assert.IsType<EventInvoker>(Ioc.Resolve<IEventInvoker>());
            // Sorting the names makes the check independent of the order in which the store
            // returns them.
            Assert.Equal(EventNames, Ioc.Resolve<IEventStore>().GetEventInfo().Select(x => x.EventName).OrderBy(x => x));
        }

        [Fact]
        public void Events_lists_the_event_names()
        {
            Assert.Equal(EventNames, Api.Get("events").Select(x => (string)x).OrderBy(x => x));
        }

        [Fact]
        public void Sample_gives_an_events_example_and_empty_text_for_an_unknown_name()
        {
            var sample = (string)Api.Get("events/samples/itemupdatedevent");

            Assert.Contains("\"oldValue\"", sample);
            // An unknown event name yields empty text rather than an error.
            Assert.Equal("", (string)Api.Get("events/samples/nosuchevent"));
        }

        /// <summary>Records each step after a delay, and throws at the step named FailAt.</summary>
        private class SlowBehavior : IFeaturePipelineBehavior
        {
            public readonly List<string> Steps = new List<string>();
            public string FailAt;

            private async Task Step(string name)
            {
                // The delay means a step is recorded only after an await; if the pipeline did not
                // await the behavior, the feature's entry would land before the behavior's entry.
                await Task.Delay(50);
                Steps.Add(name);
                if (name == FailAt)
                    throw new InvalidOperationException(name);
            }

            public Task ExecutingAsync(IFeatureCommand command) => Step("executing");
            public Task ExecutedAsync(IFeatureCommand command, IFeatureResult result) => Step("executed");
            public Task OnErrorAsync(IFeatureCommand command, Exception ex) => Step("error");
        }

        private class StepFeature : IFeature<StepFeature.Command, StepFeature.Result>
        {
            /// <summary>
            /// Set to the behavior's list, so one list records both in call order.
            /// </summary>
            public List<string> Steps;
            public bool Fail;

            public Task<Result> ExecuteAsync(Command command)
            {
                Steps.Add("feature");
                if (Fail)
                    throw new InvalidOperationException("feature");
                return Task.FromResult(new Result());
            }

            public class Command : IFeatureCommand { }
            public class Result : IFeatureResult { }
        }

        [Fact]
        public async Task The_pipeline_awaits_each_behavior_and_hands_its_failure_to_the_caller()
        {
            var behavior = new SlowBehavior();
            var pipeline = new FeaturePipeline();
            pipeline.AddBehavior(behavior);
            // Each run uses a fresh feature bound to the behavior's list; fail makes the feature
            // itself throw.
            Task Run(bool fail) => pipeline.ExecuteAsync(new StepFeature { Steps = behavior.Steps, Fail = fail }, new StepFeature.Command());

            await Run(false);
            Assert.Equal("feature", (await Assert.ThrowsAsync<InvalidOperationException>(() => Run(true))).Message);
            behavior.FailAt = "executing";
            Assert.Equal("executing", (await Assert.ThrowsAsync<InvalidOperationException>(() => Run(false))).Message);

            // Trace: the first run gives executing, feature, executed; the second gives executing,
            // feature, then error as the feature throws, yet the caller gets the feature's
            // exception; the third throws inside executing, so neither the feature nor the error
            // step runs.
            Assert.Equal(new[] { "executing", "feature", "executed", "executing", "feature", "error", "executing" }, behavior.Steps);
        }
    }
}
