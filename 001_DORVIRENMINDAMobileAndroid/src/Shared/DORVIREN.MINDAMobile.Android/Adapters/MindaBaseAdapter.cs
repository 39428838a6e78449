/*
 * Base for list adapters tied to an Activity that report user actions as named commands.
 * Subclasses reload their rows through SetData and call InvokeCommand, which raises CommandInvoked
 * with the command, the affected item and, in the generic overload, extra data of any type.
 */
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using DORVIREN.MINDAMobile.Core.ViewModels;
using System;

namespace DORVIREN.MINDAMobile.Android.Adapters
{
    public abstract class MindaBaseAdapter<T> : BaseAdapter<T>
    {
        protected Activity Activity { get; private set; }

        protected MindaBaseAdapter(Activity activity)
        {
            Activity = activity;
        }

        public abstract void SetData();

        public event EventHandler<CommandEventArgs<T>> CommandInvoked;
        /// <summary>
        /// The item defaults to default(T), so commands that do not concern a row can leave it out;
        /// with no subscribers nothing is raised.
        /// </summary>
        public void InvokeCommand(object sender, ICommand command, T item = default)
        {
            CommandInvoked?.Invoke(sender, new()
            {
                Command = command,
                Item = item
            });
        }
        public void InvokeCommand<U>(object sender, ICommand command, T item, U extraData)
        {
            // The extended arguments go through the same event, so listeners must type-test the
            // args to read ExtraData.
            CommandInvoked?.Invoke(sender, new CommandEventArgs<T, U>()
            {
                Command = command,
                Item = item,
                ExtraData = extraData
            });
        }
        /// <summary>
        /// Holds only a name; subclasses keep instances as fields so each raised event says which
        /// action happened.
        /// </summary>
        protected class Command : ICommand
        {
            public Command(string commandName)
            {
                CommandName = commandName;
            }
            public string CommandName { get; }
        }
    }
}
