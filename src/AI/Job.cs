/*
 * Runs a fixed sequence of AI tasks one at a time, moving through them on repeated calls to
 * ProcessJob. Each call gives the current task exactly one step: it starts the task, ticks it, or
 * moves past it once it reports finished. Leaving a finished task therefore costs one extra call.
 */
using System;
using System.Collections.Generic;
using Carthage;

namespace NapalmMorning.AI
{
    public class Job
    {
        public enum jobState
        {
            notStarted, inProgress, finished
        }

        Task[] tasks;
        int currentTask;

        public jobState state;

        public Job(params Task[] input)
        {
            this.state = jobState.notStarted;
            // The params array is copied, so later changes to the caller's array don't replace or
            // reorder the job's tasks.
            this.tasks = new Task[input.Length];
            input.CopyTo(this.tasks, 0);
            this.currentTask = 0;
        }

        public void ProcessJob()
        {
            if (this.state == jobState.notStarted)
                this.state = jobState.inProgress;

            Task thisTask = this.tasks[this.currentTask];
            if (thisTask.state == Task.taskState.notStarted)
            {
                thisTask.StartTask();
            }
            else if (thisTask.state == Task.taskState.finished)
            {
                this.currentTask++;
            }
            else
            {
                thisTask.ProcessTask();
            }

            // The job is marked finished on the same call that steps past the last task.
            if (this.currentTask >= this.tasks.Length)
                this.state = jobState.finished;
        }

        public Task GetCurrentTask()
        {
            return this.tasks[this.currentTask];
        }
    }
}
