using System;
using System.Linq;
using System.Windows.Forms;

namespace WizRenameRecording.Tests
{
    public static class Dialogs
    {
        /// <summary>
        /// Answers a modal dialog from inside its own message loop: the first open form that
        /// matches is handed to answer, once. Dispose the timer after the dialog returns.
        /// </summary>
        public static Timer Answer(Func<Form, bool> match, Action<Form> answer)
        {
            Timer timer = new Timer();
            timer.Interval = 100;
            timer.Tick += delegate
            {
                Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(match);
                if (dialog == null) return;
                timer.Stop();
                answer(dialog);
            };
            timer.Start();
            return timer;
        }
    }
}
