using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DL500.Api;
using DL500.Tests.Database;
using DL500GUI;
using Xunit;
using static DL500.Tests.GUI.DialogTestHelp;
using static DL500.Tests.Host.HostJobTests;

namespace DL500.Tests.Host
{
    /// <summary>
    /// The main window opened through the real DL500Api on a system of a database in the temp
    /// folder, with a timer that answers the dialogs it opens as queued and notes any other.
    /// </summary>
    public abstract class WindowTest : IDisposable
    {
        protected readonly IDL500Api api = new DL500GUI.Api.DL500Api();
        private protected readonly TempDatabase database = new TempDatabase();
        protected readonly IDBEditor editor;
        protected readonly Form window;
        protected readonly Queue<Action<Form>> answers = new Queue<Action<Form>>();
        protected readonly List<string> unexpected = new List<string>();
        private readonly Timer dialogs = new Timer { Interval = 100 };

        protected WindowTest()
        {
            api.CreateSystem(database.Path, null, 1, "first");
            editor = api.OpenSystem(database.Path, null, 1);
            window = (Form)editor;
            dialogs.Tick += AnswerDialogs;
        }

        /// <summary>
        /// Starts answering dialogs and shows the window as ShowEditor shows it, but not modal.
        /// </summary>
        protected void Show()
        {
            dialogs.Start();
            window.Show();
        }

        public virtual void Dispose()
        {
            dialogs.Dispose();
            editor.Close();
            database.Dispose();
        }

        /// <summary>
        /// The dialogs to answer at a tick of the timer.
        /// </summary>
        protected abstract IEnumerable<Form> Dialogs();

        /// <summary>
        /// Answers the next dialog the window opens, which must be a T.
        /// </summary>
        protected void Answer<T>(Action<T> answer) where T : Form
        {
            answers.Enqueue(form =>
            {
                Assert.IsType<T>(form);
                answer((T)form);
            });
        }

        /// <summary>
        /// Answers the next message box with the given button (mono's message box keeps its text in
        /// msgbox_text and names its buttons after their results).
        /// </summary>
        protected void AnswerBox(DialogResult result)
        {
            answers.Enqueue(form =>
            {
                Assert.NotNull(form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance));
                Controls(form).OfType<Button>().Single(button => button.Text.Replace("&", "") == result.ToString()).PerformClick();
            });
        }

        protected void AssertDialogsAnswered()
        {
            Assert.Empty(unexpected);
            Assert.Empty(answers);
        }

        /// <summary>
        /// Runs a context menu handler of the window, as a click on its menu item does.
        /// </summary>
        protected void Popup(string handler)
        {
            window.GetType().GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(window, new object[] { null, EventArgs.Empty });
            Application.DoEvents();
        }

        /// <summary>
        /// The node at the given path of texts under the first node of the tree.
        /// </summary>
        protected static TreeNode Node(TreeView tree, params string[] path)
        {
            TreeNode node = tree.Nodes[0];
            foreach (string text in path)
                node = node.Nodes.Cast<TreeNode>().Single(child => child.Text == text);
            return node;
        }

        /// <summary>
        /// Types a value into the grid of the selected device, as a user does.
        /// </summary>
        protected void Edit(string property, object value)
        {
            Edit(GridItem(property), value);
        }

        /// <summary>
        /// Stores a value typed or chosen in a grid item as the grid does: mono's grid entry sets
        /// the property, reads it back and raises the grid's change event if it then equals the
        /// value set.
        /// </summary>
        protected static void Edit(GridItem item, object value)
        {
            item.GetType().GetMethod("SetValue").Invoke(item, new[] { value, null });
            Application.DoEvents();
        }

        /// <summary>
        /// Opens the editor of a property of the selected device, as its button in the grid does,
        /// and stores what the editor gives back.
        /// </summary>
        protected void EditWithEditor(string property)
        {
            GridItem item = GridItem(property);
            UITypeEditor propertyEditor = (UITypeEditor)item.PropertyDescriptor.GetEditor(typeof(UITypeEditor));
            Edit(property, propertyEditor.EditValue((ITypeDescriptorContext)item, (IServiceProvider)item, item.Value));
        }

        protected GridItem GridItem(string property)
        {
            PropertyGrid grid = Controls(window).OfType<PropertyGrid>().First();
            return GridItems(Root(grid)).Single(entry => ((PropBag.PropertySpecDescriptor)entry.PropertyDescriptor).GetPropId == property);
        }

        protected static GridItem Root(PropertyGrid grid)
        {
            GridItem root = grid.SelectedGridItem;
            while (root.Parent != null)
                root = root.Parent;
            return root;
        }

        protected static IEnumerable<GridItem> GridItems(GridItem parent)
        {
            foreach (GridItem item in parent.GridItems)
            {
                if (item.GridItemType == GridItemType.Property)
                    yield return item;
                foreach (GridItem child in GridItems(item))
                    yield return child;
            }
        }

        /// <summary>
        /// Selects the left-hand page of the given id, as a click on its tab does, and gives its view.
        /// </summary>
        protected T Page<T>(string id) where T : Control
        {
            TabControl tabs = Find<TabControl>(window, "treeTabControl");
            tabs.SelectedTab = tabs.TabPages.Cast<TabPage>().Single(page => (string)page.Tag == id);
            return Controls(tabs.SelectedTab).OfType<T>().Single();
        }

        /// <summary>
        /// Answers the dialogs in the queued order; any other is noted by its text (mono's message box
        /// keeps it in msgbox_text) and closed.
        /// </summary>
        private void AnswerDialogs(object sender, EventArgs e)
        {
            foreach (Form form in Dialogs().ToArray())
            {
                try
                {
                    if (answers.Count == 0)
                        throw new InvalidOperationException("unexpected");
                    answers.Dequeue()(form);
                }
                catch (Exception ex)
                {
                    FieldInfo text = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                    unexpected.Add(form.Text + ": " + (text != null ? text.GetValue(form) : "") + " (" + ex.Message + ")");
                    form.Close();
                }
            }
        }
    }
}
