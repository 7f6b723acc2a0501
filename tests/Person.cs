using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Answers the dialogs a library opens, in order, the way a person would: on a WinForms Timer it
/// fills the named box of the open dialog and presses the button with the given result.
/// </summary>
static class Person
{
    public static void Answers(params Action<Form>[] steps)
    {
        Queue<Action<Form>> queue = new Queue<Action<Form>>(steps);
        Timer timer = new Timer { Interval = 300 };
        timer.Tick += (s, e) =>
        {
            Form open = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && f.Modal);
            if (open == null)
                return;
            if (queue.Count <= 1)
                timer.Stop();
            queue.Dequeue()(open);
        };
        timer.Start();
    }

    public static Action<Form> Press(DialogResult button, string box = null, Func<string> text = null)
    {
        return f =>
        {
            if (box != null)
                ((TextBox)f.Controls[box]).Text = text();
            f.Controls.OfType<Button>().First(b => b.DialogResult == button).PerformClick();
        };
    }
}
