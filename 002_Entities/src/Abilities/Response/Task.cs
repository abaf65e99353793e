/*
 * Provides the lifecycle for tasks that an ITasked owner activates, updates each frame and then
 * finishes or dismisses, posting start and end notifications through NotificationCenter. T is the
 * concrete task type, so OnActivate and Finish take an owner typed for that task.
 */
using System;
using Services;

namespace Abilities.Response
{
    public abstract class Task<T> where T : Task<T>
    {
        public bool Finished { get; private set; }

        public const string StartedNotification = "Task.StartedNotification";
        public const string EndedNotification = "Task.EndedNotification";

        public readonly string Uid;

        protected abstract void OnUpdate(float deltaTime);
        protected abstract void OnActivate(ITasked<T> tasked);
        protected abstract void OnDismiss();

        protected Task()
        {
            // New tasks get a fresh GUID string; the other constructor reuses a given uid.
            Uid = Guid.NewGuid().ToString();
        }

        protected Task(string uid)
        {
            Uid = uid;
        }

        public void Activate(ITasked<T> tasked)
        {
            // Finished is cleared so a reactivated task runs its updates again.
            Finished = false;
            OnActivate(tasked);
            NotificationCenter.Default.PostNotification(StartedNotification, this, tasked);
        }

        public void Update(float deltaTime)
        {
            if (!Finished)
                OnUpdate(deltaTime);
        }

        protected void Finish(ITasked<T> tasked)
        {
            Finished = true;
            NotificationCenter.Default.PostNotification(EndedNotification, this, tasked);
        }

        /// <summary>
        /// Posts the same EndedNotification as Finish, but leaves Finished unchanged.
        /// </summary>
        public void Dismiss(ITasked<T> tasked)
        {
            OnDismiss();
            NotificationCenter.Default.PostNotification(EndedNotification, this, tasked);
        }

    }
}
