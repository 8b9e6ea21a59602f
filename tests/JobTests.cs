/*
 * Checks that a job works through its tasks one at a time, one step per call. A job is built from
 * two counting tasks and driven only by repeated ProcessJob calls. After each call the test reads
 * the job's state, each task's state and which task is current.
 */
using NapalmMorning.AI;
using Xunit;

namespace NapalmMorning.Tests
{
    public class JobTests
    {
        /// <summary>A task that finishes on its second process.</summary>
        class Steps : Task
        {
            public int processed;

            /// <summary>
            /// Hands back a fresh task, so the copy's count starts from zero rather than from this
            /// one's.
            /// </summary>
            public override Task Clone() { return new Steps(); }

            /// <summary>
            /// Starting only marks the task in progress and counts nothing; the two counted steps
            /// come from later ProcessTask calls.
            /// </summary>
            public override void StartTask() { state = taskState.inProgress; }

            public override void ProcessTask()
            {
                // Pre-increment, so the second call sees 2 and finishes the task; any later call
                // goes on counting without changing the state.
                if (++processed == 2)
                    state = taskState.finished;
            }
        }

        [Fact]
        public void AJobRunsItsTasksInTurnOneStepACall()
        {
            Steps first = new Steps(), second = new Steps();
            Job job = new Job(first, second);
            Assert.Equal(Job.jobState.notStarted, job.state);

            // The first call starts the first task and leaves the second untouched.
            job.ProcessJob();
            Assert.Equal(Job.jobState.inProgress, job.state);
            Assert.Equal(Task.taskState.inProgress, first.state);
            Assert.Equal(Task.taskState.notStarted, second.state);
            job.ProcessJob();
            job.ProcessJob();
            // After three calls the first task has been started and processed twice, yet it is
            // still the current one.
            Assert.Same(first, job.GetCurrentTask());
            Assert.Equal(Task.taskState.finished, first.state);
            job.ProcessJob();
            Assert.Same(second, job.GetCurrentTask());
            // The job stays in progress after seven calls and finishes on the eighth, with the
            // second task processed exactly twice.
            for (int i = 0; i < 3; i++)
                job.ProcessJob();
            Assert.Equal(Job.jobState.inProgress, job.state);
            job.ProcessJob();
            Assert.Equal(Job.jobState.finished, job.state);
            Assert.Equal(2, second.processed);
        }
    }
}
