using System;
using System.Drawing;
using System.Windows.Forms;
using System.IO;

namespace Expenses {
    /// <summary>
    /// Choose a directory.
    /// </summary>
    public class FolderDialog:Form {
        private static readonly String ROOT = Path.DirectorySeparatorChar.ToString();
        private const String PLACEHOLDER = "*";


        private System.Windows.Forms.TreeView treeView;
        private System.Windows.Forms.TextBox textBox;
        private System.Windows.Forms.Button softkeyOK;
        private System.Windows.Forms.Button softkeyCancel;
        private System.Windows.Forms.MainMenu mainMenu1;
        private Microsoft.WindowsCE.Forms.InputPanel inputPanel1;
        public string DirectoryName=ROOT;
        public bool AllowNewDirectories=true;

        /// <summary>
        /// The constructor.
        /// </summary>
        public FolderDialog() {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
            //get screensize
            double xscale=System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Width/(double)240;
            // Same 240x294 design basis as the stored screen layouts. A 480x588 working area gives
            // 2.0 on both axes and a 480x390 client area.
            double yscale=System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Height/(double)294;
            
            this.ClientSize=new Size((int)(240*xscale),(int)(195*yscale));
            this.treeView.Size=new Size((int)(240*xscale),(int)(143*yscale));
            this.textBox.Size=new Size((int)(240*xscale),(int)(20*yscale));
            // The tree sits one pixel below the text box and both buttons one pixel below the
            // tree, so positions follow the scaled heights.
            this.treeView.Location=new Point(0,this.textBox.Height+1);

            this.softkeyOK.Location=new Point(0,this.treeView.Top+this.treeView.Height+1);
            // OK spans 0 to 170 and Cancel 170 to 240 in design units, together filling the full
            // width.
            this.softkeyCancel.Location=new Point((int)( 170*xscale),this.treeView.Top+this.treeView.Height+1);
            this.softkeyOK.Size=new Size((int)(170*xscale),(int)(30*yscale));
            this.softkeyCancel.Size=new Size((int)(70*xscale),(int)( 30*yscale));
			
            this.treeView.Nodes.Add(ROOT);
            this.PopulateSubTree(this.treeView.Nodes[0]);
            this.treeView.Nodes[0].Expand();

            this.treeView.AfterSelect+=new TreeViewEventHandler(treeView_AfterSelect);
            // Registered for BeforeExpand, so children are loaded before the node opens.
            this.treeView.BeforeExpand+=new TreeViewCancelEventHandler(treeView_BeforeExpand);
            this.Activated+=new	EventHandler(FolderDialog_Activated);
        }

        /// <summary>
        /// Adds one node per subdirectory, each with a placeholder child. Errors from reading the
        /// directory propagate to the caller.
        /// </summary>
        private void PopulateSubTree(TreeNode node) {
            // Show the cursor busy while browsing the specified directory
            Cursor.Current=Cursors.WaitCursor;
			
            // Help variables
            string parentDirPath=GetFullPath(node);

            // First step: get the directory
            DirectoryInfo dirInfo=new DirectoryInfo(parentDirPath);
			
            // Second step: Store all directories in the TreeView
            DirectoryInfo[] subDirInfos=dirInfo.GetDirectories();
            treeView.BeginUpdate(); // Prevent flickering

            TreeNode newNode;
            foreach (DirectoryInfo subDirInfo in subDirInfos) {
                newNode=new TreeNode(subDirInfo.Name);
                node.Nodes.Add(newNode);
                newNode.Nodes.Add(PLACEHOLDER); // Placeholder needed so the TreeView shows the + sign gthat indicates that the node has childnodes which have to be loaded on demand
            }
            treeView.EndUpdate();
            // End of part to store druectories

            // Show the cursor normal again
            Cursor.Current=Cursors.Default;
        }

        /// <summary>
        /// Get full path of the directory
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        private string GetFullPath(TreeNode node) {
            string resultPath=node.Text;
            while (node.Parent!=null) {
                node=node.Parent;
                resultPath=node.Text+Path.DirectorySeparatorChar+resultPath;
            }
            // Ancestors are joined with separators, then leading separators are trimmed and one is
            // restored. Root "\" gives "\", and "Docs" under it builds "\\Docs", which becomes
            // "\Docs".
            return Path.DirectorySeparatorChar+resultPath.TrimStart(Path.DirectorySeparatorChar);
        }

        /// <summary>
        /// Delegation method for BeforeExpand event
        /// </summary>
        /// <remarks>
        /// Loads the subtree of the expanded node on demand when it still holds
        /// only the placeholder node.
        /// </remarks>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void treeView_BeforeExpand(Object sender,TreeViewCancelEventArgs e) {
            TreeNodeCollection nodes=e.Node.Nodes;
            // Check node: first node is placeholder? Then populate
            if (nodes.Count==1&&nodes[0].Text.Equals(PLACEHOLDER)) {
                nodes.Remove(nodes[0]);
                try {
                    this.PopulateSubTree(e.Node);
                } catch (Exception) {
                    // Directory could not be read: keep the node collapsed and loadable later
                    nodes.Add(PLACEHOLDER);
                    Cursor.Current=Cursors.Default;
                    e.Cancel=true;
                }
            }
        }

        /// <summary>
        /// Set the value in the textbox
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void treeView_AfterSelect(Object sender,TreeViewEventArgs e) {
            this.textBox.Text=this.GetFullPath(e.Node);
        }

        private void FolderDialog_Activated(object sender,EventArgs e) {
            // Runs on every activation, so the text box is reset to DirectoryName each time. It is
            // read-only unless new directories are allowed.
            this.textBox.ReadOnly=!this.AllowNewDirectories;
            this.textBox.Text=this.DirectoryName;
        }
        #region Windows Form Designer generated code

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing) {
            base.Dispose(disposing);
        }
		
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.treeView=new System.Windows.Forms.TreeView();
            this.textBox=new System.Windows.Forms.TextBox();
            this.softkeyOK=new System.Windows.Forms.Button();
            this.softkeyCancel=new System.Windows.Forms.Button();
            this.mainMenu1=new System.Windows.Forms.MainMenu();
            this.inputPanel1=new Microsoft.WindowsCE.Forms.InputPanel();
            // 
            // treeView
            // 
            this.treeView.ImageIndex=-1;
            this.treeView.Location=new System.Drawing.Point(0,21);
            this.treeView.SelectedImageIndex=-1;
            this.treeView.Size=new System.Drawing.Size(240,143);
            // 
            // textBox
            // 
            this.textBox.Size=new System.Drawing.Size(240,20);
            this.textBox.Text="";
            // 
            // softkeyOK
            // 
            this.softkeyOK.Location=new System.Drawing.Point(0,165);
            this.softkeyOK.Size=new System.Drawing.Size(170,30);
            this.softkeyOK.Text="OK";
            this.softkeyOK.Click+=new System.EventHandler(this.softkeyOK_Click);
            // 
            // softkeyCancel
            // 
            this.softkeyCancel.Location=new System.Drawing.Point(170,165);
            this.softkeyCancel.Size=new System.Drawing.Size(70,30);
            this.softkeyCancel.Text="Cancel";
            this.softkeyCancel.Click+=new System.EventHandler(this.softkeyCancel_Click);
            // 
            // FolderDialog
            // 
            this.ClientSize=new System.Drawing.Size(240,195);
            this.Controls.Add(this.softkeyCancel);
            this.Controls.Add(this.softkeyOK);
            this.Controls.Add(this.textBox);
            this.Controls.Add(this.treeView);
            this.Menu=this.mainMenu1;
            this.Text="Choose directory";
            this.Closing+=new System.ComponentModel.CancelEventHandler(this.FolderDialog_Closing);

        }


        #endregion
        private void softkeyOK_Click(object sender,System.EventArgs e) {
            // The trimmed text is returned as it stands, whether picked in the tree or typed.
            this.DirectoryName=this.textBox.Text.Trim();
            this.DialogResult=DialogResult.OK;
            this.Close();
        }

        private void softkeyCancel_Click(object sender,System.EventArgs e) {
            this.DialogResult=DialogResult.Cancel;
            this.Close();
        }

        private void FolderDialog_Closing(object sender,System.ComponentModel.CancelEventArgs e) {
            // Hides the soft input panel so it does not stay up after the dialog closes.
            this.inputPanel1.Enabled=false;
        }
    }
}
