using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Branelor.Multiwell.GUI
{
    /// <summary>
    /// Dialog with a tree of groups (the nodes under the root) and their items, each with a check
    /// image: 0 checked, 1 unchecked, 2 partly checked. The callers fill treeView with nodes whose
    /// Checked flag is set and call UpdateTree; a click on a node checks or unchecks it with all
    /// nodes below it.
    /// </summary>
    public class AnalyzerTreeViewDlg : Form
    {
        private const int imageChecked = 0;
        private const int imageUnchecked = 1;
        private const int imageMixed = 2;

        public TreeView treeView;
        protected Button buttonOK;
        protected Button buttonCancel;
        private Panel panelButtons;

        public AnalyzerTreeViewDlg()
        {
            treeView = new TreeView { Dock = DockStyle.Fill, ImageList = CreateCheckImages() };
            buttonOK = new Button { Text = "OK", DialogResult = DialogResult.OK, Size = new Size(75, 23) };
            buttonCancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Size = new Size(75, 23) };
            panelButtons = new Panel { Dock = DockStyle.Bottom, Height = 31 };
            panelButtons.Controls.Add(buttonOK);
            panelButtons.Controls.Add(buttonCancel);
            buttonCancel.Left = buttonOK.Right + 10;
            Controls.Add(treeView);
            Controls.Add(panelButtons);
            AcceptButton = buttonOK;
            CancelButton = buttonCancel;
            treeView.NodeMouseClick += OnNodeClicked;
        }

        /// <summary>Group name (a node under the root) to the texts of its checked items.</summary>
        public Dictionary<string, List<string>> GetCheckedItems()
        {
            var result = new Dictionary<string, List<string>>();
            foreach (TreeNode root in treeView.Nodes)
            {
                foreach (TreeNode group in root.Nodes)
                {
                    var items = new List<string>();
                    foreach (TreeNode item in group.Nodes)
                    {
                        if (item.Checked)
                            items.Add(item.Text);
                    }
                    result[group.Text] = items;
                }
            }
            return result;
        }

        /// <summary>Sets every parent's check state from its items and every node's check image.</summary>
        public void UpdateTree()
        {
            foreach (TreeNode node in treeView.Nodes)
                UpdateNode(node);
        }

        protected virtual void OnNodeClicked(object sender, TreeNodeMouseClickEventArgs e)
        {
            bool check = e.Node.SelectedImageIndex != imageChecked;
            SetChecked(e.Node, check);
            UpdateTree();
        }

        private static void SetChecked(TreeNode node, bool check)
        {
            node.Checked = check;
            foreach (TreeNode child in node.Nodes)
                SetChecked(child, check);
        }

        private static int UpdateNode(TreeNode node)
        {
            int image;
            if (node.Nodes.Count == 0)
            {
                image = node.Checked ? imageChecked : imageUnchecked;
            }
            else
            {
                bool all = true;
                bool none = true;
                foreach (TreeNode child in node.Nodes)
                {
                    int childImage = UpdateNode(child);
                    all &= childImage == imageChecked;
                    none &= childImage == imageUnchecked;
                }
                image = all ? imageChecked : none ? imageUnchecked : imageMixed;
                node.Checked = all;
            }
            node.ImageIndex = image;
            node.SelectedImageIndex = image;
            return image;
        }

        private static ImageList CreateCheckImages()
        {
            var images = new ImageList { ImageSize = new Size(16, 16) };
            foreach (ButtonState state in new[] { ButtonState.Checked, ButtonState.Normal, ButtonState.Checked | ButtonState.Inactive })
            {
                var bitmap = new Bitmap(16, 16);
                using (Graphics g = Graphics.FromImage(bitmap))
                {
                    ControlPaint.DrawCheckBox(g, new Rectangle(1, 1, 14, 14), state | ButtonState.Flat);
                }
                images.Images.Add(bitmap);
            }
            return images;
        }
    }
}
