/*
 * Base for one step of AI work. Job calls StartTask while state is notStarted, then calls
 * ProcessTask repeatedly until the subclass sets state to finished.
 */
namespace NapalmMorning.AI
{
    public abstract class Task
    {
        public enum taskState
        {
            notStarted, inProgress, finished
        }

        public string identifier { get; protected set; }

        public taskState state;

        public Task()
        {
            this.state = taskState.notStarted;
            this.identifier = "";
        }

        private Task(string id)
        {
            this.identifier = id;
        }

        public abstract Task Clone();

        public abstract void StartTask();

        public abstract void ProcessTask();
    }
}
