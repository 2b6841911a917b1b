// Stand-in for MediaPortal's MediaPortal.Dialogs (Dialogs.dll): the yes/no and menu dialogs. A dialog opens as
// the Dialog render layer, announces itself with GUI_MSG_WINDOW_INIT, draws a frame, and takes the user's
// answer as the next line of standard input.
using System;
using System.Collections.Generic;
using MediaPortal.GUI.Library;

namespace MediaPortal.Dialogs
{
    public abstract class GUIDialogWindow : GUIWindow
    {
        private string heading;

        protected GUIDialogWindow(int windowId) : base(windowId)
        {
        }

        public void SetHeading(string text)
        {
            heading = text;
        }

        public override void RenderLayer(float timePassed)
        {
            GUIControl.Print("== " + heading + " ==");
            foreach (string line in GetLines())
                GUIControl.Print(line);
        }

        protected abstract IEnumerable<string> GetLines();

        protected string ShowModal()
        {
            GUILayerManager.RegisterLayer(this, GUILayerManager.LayerType.Dialog);
            GUIWindowManager.SendMessage(new GUIMessage(GUIMessage.MessageType.GUI_MSG_WINDOW_INIT, GetID, 0, 0, 0, 0, null));
            GUILayerManager.Render(0);
            string answer = Console.ReadLine();
            GUILayerManager.RegisterLayer(null, GUILayerManager.LayerType.Dialog);
            return answer == null ? string.Empty : answer.Trim();
        }
    }

    /// <summary>
    /// Confirmed by an answer that starts with y.
    /// </summary>
    public class GUIDialogYesNo : GUIDialogWindow
    {
        private readonly string[] lines = new string[4];

        public GUIDialogYesNo() : base(100)
        {
        }

        public bool IsConfirmed { get; private set; }

        public void SetLine(int lineNumber, string text)
        {
            lines[lineNumber] = text;
        }

        public void DoModal(int parentWindowId)
        {
            IsConfirmed = ShowModal().StartsWith("y", StringComparison.OrdinalIgnoreCase);
        }

        protected override IEnumerable<string> GetLines()
        {
            foreach (string line in lines)
            {
                if (line != null)
                    yield return line;
            }
            yield return "(y/n)";
        }
    }

    /// <summary>
    /// Answered by an item number; anything else, an empty line included, cancels with SelectedId -1.
    /// </summary>
    public class GUIDialogMenu : GUIDialogWindow
    {
        private readonly List<GUIListItem> items = new List<GUIListItem>();

        public GUIDialogMenu() : base(2012)
        {
        }

        public int SelectedId { get; private set; }

        public int SelectedLabel { get; set; }

        public void Add(GUIListItem item)
        {
            items.Add(item);
        }

        public void Reset()
        {
            items.Clear();
            SetHeading(string.Empty);
            SelectedLabel = 0;
        }

        /// <summary>
        /// parentWindowId is ignored in this stub, while MediaPortal's dialog uses it to find the
        /// window it is shown over.
        /// </summary>
        public void DoModal(int parentWindowId)
        {
            int number;
            SelectedId = -1;
            if (int.TryParse(ShowModal(), out number) && number >= 1 && number <= items.Count)
            {
                SelectedId = number;
                SelectedLabel = number - 1;
            }
        }

        protected override IEnumerable<string> GetLines()
        {
            for (int index = 0; index < items.Count; index++)
            {
                string icon = string.IsNullOrEmpty(items[index].IconImage) ? string.Empty : " [" + items[index].IconImage + "]";
                yield return (index == SelectedLabel ? "> " : "  ") + (index + 1) + ". " + items[index].Label + icon;
            }
        }
    }
}
