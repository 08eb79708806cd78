/*
 * Shows a remote desktop image fetched through Connection inside a resizable, scrollable area, and
 * turns stylus taps, drags, toolbar buttons and menu items into short text commands sent through
 * RequestDesktop. Load reads the public connection and display fields, opens the session, and
 * shows the first image. After each command that is not send-only, UpdateImage places the
 * connection's latest image at the current scroll offset. picDesktop_MouseDown, picDesktop_MouseUp
 * and timer1_Tick share m_iClicks and m_iMilliseconds to tell single, double and right clicks
 * apart. SetDesktopSize lays out the panels from DesktopSize, Landscape and the separator height,
 * and recomputes the scroll limits.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.WindowsCE.Forms;
using System.Runtime.InteropServices;
using System.Threading;

namespace J_Desktop
{
	public partial class frmDesktop : System.Windows.Forms.Form
	{
		private System.Windows.Forms.ImageList imageList1;
		private System.Windows.Forms.ContextMenu contextDesktop;
		private System.Windows.Forms.ToolBar bar;
		private System.Windows.Forms.ToolBarButton butLight;
		private System.Windows.Forms.TextBox txtText;
		private Microsoft.WindowsCE.Forms.InputPanel inputPanel1;

		/// <summary>
		/// Address, Port, Username and Password are read only once, when frmDesktop_Load builds the
		/// Connection, so they must be set before the form loads.
		/// </summary>
		public string Address;
		public int Port;
		public int Colors;
		public string Username;
		public string Password;
		/// <summary>
		/// A width of exactly 240 makes SetDesktopSize use the layout without scroll bars;
		/// DesktopWidth and DesktopHeight swap these values when Landscape is set.
		/// </summary>
		public Size DesktopSize;
		public Size ServerResize = new Size(0,0);
		public bool Landscape = false;

		private Panel pnlUpper;
		private Panel pnlDesktop;
		private PictureBox picDesktop;
		private Point m_mouseDownPos;
		private Point m_mouseClickPos;

		private Panel hScroll;
		private PictureBox hCursor;
		private Panel vScroll;
		private PictureBox vCursor;
		private Connection m_Connection;
		/// <summary>
		/// The scroll values are offsets in desktop pixels, kept between 0 and the matching
		/// maximum; UpdateImage applies them as negative picture positions.
		/// </summary>
		private int m_vScrollValue;
		private int m_hScrollValue;
		/// <summary>
		/// Each maximum is the desktop size minus the visible panel size, recomputed in
		/// SetDesktopSize.
		/// </summary>
		private int m_vScrollMaximum;
		private int m_hScrollMaximum;

		private Panel pnlSeparator;

		/// <summary>
		/// Height of the upper area, including the horizontal scroll bar; pnlSeparator_MouseMove
		/// changes it within the two C_*_UPPER_HEIGHT limits.
		/// </summary>
		private int m_iUpperHeight = 180;
		private bool m_bDraggingSeparator;
		private System.Windows.Forms.ToolBarButton butRefresh;
		private System.Windows.Forms.ToolBarButton butRClick;
		private System.Windows.Forms.ToolBarButton butDClick;
		/// <summary>
		/// Time counted by timer1_Tick since a first press, or since a parked tap; above
		/// C_RCLICK_TIME a release becomes a right click.
		/// </summary>
		private int m_iMilliseconds = 0;
		/// <summary>
		/// 0 means no tap is pending, 1 means one tap is parked waiting for a possible second, and
		/// 2 or more means a second press arrived, which makes the release a double click.
		/// </summary>
		private int m_iClicks = 0;
		private System.Windows.Forms.MenuItem mnuTaskManager;
		private System.Windows.Forms.MenuItem mnuDownloadFile;
		private System.Windows.Forms.MenuItem mnuDownloaded;
		private System.Windows.Forms.ToolBarButton butSendText;
		private System.Windows.Forms.ToolBarButton butSecurity;
		private System.Windows.Forms.ToolBarButton butKeyboard;
		private System.Windows.Forms.ContextMenu contextText;
		private System.Windows.Forms.MenuItem mnuGetClipboard;
		private System.Windows.Forms.MenuItem mnuSendClipboard;
		private System.Windows.Forms.MenuItem mnuCopyAll;
		private System.Windows.Forms.MenuItem mnuCutAll;
		private System.Windows.Forms.MenuItem mnuDeleteAll;
		private System.Windows.Forms.MenuItem mnuPasteAll;
		private System.Windows.Forms.MenuItem mnuDownloadZipped;
		private System.Windows.Forms.Timer timer1;
		private System.Windows.Forms.MenuItem mnuHelp;
		private System.Windows.Forms.MenuItem mnuSelectAll;
		private System.Windows.Forms.ContextMenu contextTextbox;
		private System.Windows.Forms.MenuItem mnuTextboxCopy;
		private System.Windows.Forms.MenuItem mnuTextboxCut;
		private System.Windows.Forms.MenuItem mnuTextboxPaste;
		private System.Windows.Forms.MenuItem mnuTextboxDelete;
		private System.Windows.Forms.MenuItem mnuLockDesktop;
		private System.Windows.Forms.MenuItem mnuUploadFile;
		private System.Windows.Forms.MenuItem menuItem1;
		private System.Windows.Forms.MenuItem menuItem2;
		private System.Windows.Forms.OpenFileDialog openFileDialog1;

		private Pen m_Pen;

		private const int C_MAX_UPPER_HEIGHT = 260;
		private const int C_MIN_UPPER_HEIGHT = 40; //keeps the scroll track longer than its cursor
		private const int C_SCREEN_HEIGHT = 240+32; //SIP visible
		public Settings GlobalSettings;
		
		private const int C_MAX_PROGRAMWINDOWS = 20;
		/// <summary>
		/// Each of the C_MAX_PROGRAMWINDOWS adapters is created in the constructor and wired to
		/// OnProgramClick, which sends its Tag after "WC:".
		/// </summary>
		private MenuItemEventAdapter[] m_MenuEventAdapters;

		/// <summary>
		/// Each arrow key press scrolls by this fraction of the distance left to the edge, but
		/// never by less than C_SCROLL_MIN pixels.
		/// </summary>
		private const double C_SCROLL_SPEED = 0.15; //je hoger, je hoger het minimum
		private const int C_SCROLL_MIN = 4;
		/// <summary>
		/// A release less than this many pixels from the press on both axes counts as a tap; a
		/// longer move is sent as a drag.
		/// </summary>
		private const int C_DRAG_TOLERANCE = 4;
		private const int C_RCLICK_TIME = 600; //RClick vanaf
		private const int C_DBLTAP_INTERVAL = 200; //Tijd binnen waarin mogelijk een double-click server-side wordt opgevangen

		#region SIP_DLLImport
		[DllImport("Coredll.dll")]
		static extern bool OpenClipboard(IntPtr hWndNewOwner);

		[DllImport("Coredll.dll")]
		static extern bool CloseClipboard();

		[DllImport("Coredll.dll")]
		static extern bool EmptyClipboard();

		[DllImport("Coredll.dll")]
		static extern bool IsClipboardFormatAvailable(uint uFormat);

		[DllImport("Coredll.dll")]
		static extern IntPtr GetClipboardData(uint uFormat);

		[DllImport("Coredll.dll")]
		static extern IntPtr SetClipboardData(uint uFormat, IntPtr hMem);
		#endregion

		public frmDesktop()
		{
			InitializeComponent();
			m_Pen = new System.Drawing.Pen(System.Drawing.Color.Black);

			m_MenuEventAdapters = new MenuItemEventAdapter[C_MAX_PROGRAMWINDOWS];
			for (int i=0; i<C_MAX_PROGRAMWINDOWS; i++) {
				m_MenuEventAdapters[i] = new MenuItemEventAdapter();
				m_MenuEventAdapters[i].Click += new System.EventHandler(this.OnProgramClick);
			}
		}


		protected override void Dispose( bool disposing )
		{
			base.Dispose( disposing );
			m_Connection.Dispose();
		}


		/// <summary>
		/// The panel, scroll bar and picture sizes and positions set here are replaced by
		/// SetDesktopSize when the form loads. Image index 9 on butLight is the idle icon and 10
		/// the busy icon, and RequestDesktop switches between them.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(frmDesktop));
			this.contextDesktop = new System.Windows.Forms.ContextMenu();
			this.mnuDownloadFile = new System.Windows.Forms.MenuItem();
			this.mnuDownloadZipped = new System.Windows.Forms.MenuItem();
			this.mnuUploadFile = new System.Windows.Forms.MenuItem();
			this.menuItem1 = new System.Windows.Forms.MenuItem();
			this.mnuTaskManager = new System.Windows.Forms.MenuItem();
			this.mnuLockDesktop = new System.Windows.Forms.MenuItem();
			this.mnuDownloaded = new System.Windows.Forms.MenuItem();
			this.menuItem2 = new System.Windows.Forms.MenuItem();
			this.mnuHelp = new System.Windows.Forms.MenuItem();
			this.imageList1 = new System.Windows.Forms.ImageList();
			this.bar = new System.Windows.Forms.ToolBar();
			this.butLight = new System.Windows.Forms.ToolBarButton();
			this.butRefresh = new System.Windows.Forms.ToolBarButton();
			this.butRClick = new System.Windows.Forms.ToolBarButton();
			this.butDClick = new System.Windows.Forms.ToolBarButton();
			this.butSecurity = new System.Windows.Forms.ToolBarButton();
			this.butKeyboard = new System.Windows.Forms.ToolBarButton();
			this.butSendText = new System.Windows.Forms.ToolBarButton();
			this.contextText = new System.Windows.Forms.ContextMenu();
			this.mnuGetClipboard = new System.Windows.Forms.MenuItem();
			this.mnuSendClipboard = new System.Windows.Forms.MenuItem();
			this.mnuSelectAll = new System.Windows.Forms.MenuItem();
			this.mnuCopyAll = new System.Windows.Forms.MenuItem();
			this.mnuCutAll = new System.Windows.Forms.MenuItem();
			this.mnuDeleteAll = new System.Windows.Forms.MenuItem();
			this.mnuPasteAll = new System.Windows.Forms.MenuItem();
			this.txtText = new System.Windows.Forms.TextBox();
			this.contextTextbox = new System.Windows.Forms.ContextMenu();
			this.mnuTextboxCopy = new System.Windows.Forms.MenuItem();
			this.mnuTextboxCut = new System.Windows.Forms.MenuItem();
			this.mnuTextboxPaste = new System.Windows.Forms.MenuItem();
			this.mnuTextboxDelete = new System.Windows.Forms.MenuItem();
			this.inputPanel1 = new Microsoft.WindowsCE.Forms.InputPanel();
			this.pnlUpper = new System.Windows.Forms.Panel();
			this.hScroll = new System.Windows.Forms.Panel();
			this.hCursor = new System.Windows.Forms.PictureBox();
			this.vScroll = new System.Windows.Forms.Panel();
			this.vCursor = new System.Windows.Forms.PictureBox();
			this.pnlDesktop = new System.Windows.Forms.Panel();
			this.picDesktop = new System.Windows.Forms.PictureBox();
			this.pnlSeparator = new System.Windows.Forms.Panel();
			this.timer1 = new System.Windows.Forms.Timer();
			this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
			// 
			// contextDesktop
			// 
			this.contextDesktop.MenuItems.Add(this.mnuDownloadFile);
			this.contextDesktop.MenuItems.Add(this.mnuDownloadZipped);
			this.contextDesktop.MenuItems.Add(this.mnuUploadFile);
			this.contextDesktop.MenuItems.Add(this.menuItem1);
			this.contextDesktop.MenuItems.Add(this.mnuTaskManager);
			this.contextDesktop.MenuItems.Add(this.mnuLockDesktop);
			this.contextDesktop.MenuItems.Add(this.mnuDownloaded);
			this.contextDesktop.MenuItems.Add(this.menuItem2);
			this.contextDesktop.MenuItems.Add(this.mnuHelp);
			// 
			// mnuDownloadFile
			// 
			this.mnuDownloadFile.Text = "Download File";
			this.mnuDownloadFile.Click += new System.EventHandler(this.mnuDownloadFile_Click);
			// 
			// mnuDownloadZipped
			// 
			this.mnuDownloadZipped.Text = "Download Zipped";
			this.mnuDownloadZipped.Click += new System.EventHandler(this.mnuDownloadZipped_Click);
			// 
			// mnuUploadFile
			// 
			this.mnuUploadFile.Text = "Upload File";
			this.mnuUploadFile.Click += new System.EventHandler(this.mnuUploadFile_Click);
			// 
			// menuItem1
			// 
			this.menuItem1.Text = "-";
			// 
			// mnuTaskManager
			// 
			this.mnuTaskManager.Text = "Task Manager";
			this.mnuTaskManager.Click += new System.EventHandler(this.mnuTaskManager_Click);
			// 
			// mnuLockDesktop
			// 
			this.mnuLockDesktop.Text = "Lock Desktop";
			this.mnuLockDesktop.Click += new System.EventHandler(this.mnuLockDesktop_Click);
			// 
			// mnuDownloaded
			// 
			this.mnuDownloaded.Text = "Report";
			this.mnuDownloaded.Click += new System.EventHandler(this.mnuDownloaded_Click);
			// 
			// menuItem2
			// 
			this.menuItem2.Text = "-";
			// 
			// mnuHelp
			// 
			this.mnuHelp.Text = "Help";
			this.mnuHelp.Click += new System.EventHandler(this.mnuHelp_Click);
			// 
			// imageList1
			// 
			this.imageList1.Images.Add(((System.Drawing.Image)(resources.GetObject("resource"))));
			this.imageList1.Images.Add(((System.Drawing.Image)(resources.GetObject("resource1"))));
			this.imageList1.Images.Add(((System.Drawing.Image)(resources.GetObject("resource2"))));
			this.imageList1.Images.Add(((System.Drawing.Image)(resources.GetObject("resource3"))));
			this.imageList1.Images.Add(((System.Drawing.Image)(resources.GetObject("resource4"))));
			this.imageList1.Images.Add(((System.Drawing.Image)(resources.GetObject("resource5"))));
			this.imageList1.Images.Add(((System.Drawing.Image)(resources.GetObject("resource6"))));
			this.imageList1.Images.Add(((System.Drawing.Image)(resources.GetObject("resource7"))));
			this.imageList1.Images.Add(((System.Drawing.Image)(resources.GetObject("resource8"))));
			this.imageList1.Images.Add(((System.Drawing.Image)(resources.GetObject("resource9"))));
			this.imageList1.Images.Add(((System.Drawing.Image)(resources.GetObject("resource10"))));
			this.imageList1.Images.Add(((System.Drawing.Image)(resources.GetObject("resource11"))));
			this.imageList1.Images.Add(((System.Drawing.Image)(resources.GetObject("resource12"))));
			this.imageList1.Images.Add(((System.Drawing.Image)(resources.GetObject("resource13"))));
			this.imageList1.Images.Add(((System.Drawing.Image)(resources.GetObject("resource14"))));
			this.imageList1.Images.Add(((System.Drawing.Image)(resources.GetObject("resource15"))));
			this.imageList1.ImageSize = new System.Drawing.Size(16, 16);
			// 
			// bar
			// 
			this.bar.Buttons.Add(this.butLight);
			this.bar.Buttons.Add(this.butRefresh);
			this.bar.Buttons.Add(this.butRClick);
			this.bar.Buttons.Add(this.butDClick);
			this.bar.Buttons.Add(this.butSecurity);
			this.bar.Buttons.Add(this.butKeyboard);
			this.bar.Buttons.Add(this.butSendText);
			this.bar.ImageList = this.imageList1;
			this.bar.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.bar.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.bar_ButtonClick);
			// 
			// butLight
			// 
			this.butLight.DropDownMenu = this.contextDesktop;
			this.butLight.ImageIndex = 9;
			this.butLight.Style = System.Windows.Forms.ToolBarButtonStyle.DropDownButton;
			// 
			// butRefresh
			// 
			this.butRefresh.ImageIndex = 13;
			// 
			// butRClick
			// 
			this.butRClick.ImageIndex = 11;
			this.butRClick.Style = System.Windows.Forms.ToolBarButtonStyle.ToggleButton;
			// 
			// butDClick
			// 
			this.butDClick.ImageIndex = 12;
			this.butDClick.Style = System.Windows.Forms.ToolBarButtonStyle.ToggleButton;
			// 
			// butSecurity
			// 
			this.butSecurity.ImageIndex = 14;
			this.butSecurity.Style = System.Windows.Forms.ToolBarButtonStyle.ToggleButton;
			// 
			// butKeyboard
			// 
			this.butKeyboard.ImageIndex = 15;
			this.butKeyboard.Style = System.Windows.Forms.ToolBarButtonStyle.ToggleButton;
			// 
			// butSendText
			// 
			this.butSendText.DropDownMenu = this.contextText;
			this.butSendText.ImageIndex = 0;
			this.butSendText.Style = System.Windows.Forms.ToolBarButtonStyle.DropDownButton;
			// 
			// contextText
			// 
			this.contextText.MenuItems.Add(this.mnuGetClipboard);
			this.contextText.MenuItems.Add(this.mnuSendClipboard);
			this.contextText.MenuItems.Add(this.mnuSelectAll);
			this.contextText.MenuItems.Add(this.mnuCopyAll);
			this.contextText.MenuItems.Add(this.mnuCutAll);
			this.contextText.MenuItems.Add(this.mnuDeleteAll);
			this.contextText.MenuItems.Add(this.mnuPasteAll);
			// 
			// mnuGetClipboard
			// 
			this.mnuGetClipboard.Text = "Get Clipboard";
			this.mnuGetClipboard.Click += new System.EventHandler(this.mnuGetClipboard_Click);
			// 
			// mnuSendClipboard
			// 
			this.mnuSendClipboard.Text = "Send to Clipboard";
			this.mnuSendClipboard.Click += new System.EventHandler(this.mnuSendClipboard_Click);
			// 
			// mnuSelectAll
			// 
			this.mnuSelectAll.Text = "Select All";
			this.mnuSelectAll.Click += new System.EventHandler(this.mnuSelectAll_Click);
			// 
			// mnuCopyAll
			// 
			this.mnuCopyAll.Text = "Copy All";
			this.mnuCopyAll.Click += new System.EventHandler(this.mnuCopyAll_Click);
			// 
			// mnuCutAll
			// 
			this.mnuCutAll.Text = "Cut All";
			this.mnuCutAll.Click += new System.EventHandler(this.mnuCutAll_Click);
			// 
			// mnuDeleteAll
			// 
			this.mnuDeleteAll.Text = "Delete All";
			this.mnuDeleteAll.Click += new System.EventHandler(this.mnuDeleteAll_Click);
			// 
			// mnuPasteAll
			// 
			this.mnuPasteAll.Text = "Paste All";
			this.mnuPasteAll.Click += new System.EventHandler(this.mnuPasteAll_Click);
			// 
			// txtText
			// 
			this.txtText.ContextMenu = this.contextTextbox;
			this.txtText.Location = new System.Drawing.Point(0, 208);
			this.txtText.Multiline = true;
			this.txtText.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.txtText.Size = new System.Drawing.Size(240, 32);
			this.txtText.Text = "";
			this.txtText.KeyDown += new System.Windows.Forms.KeyEventHandler(this.txtText_KeyDown);
			this.txtText.LostFocus += new System.EventHandler(this.txtText_LostFocus);
			this.txtText.GotFocus += new System.EventHandler(this.txtText_GotFocus);
			this.txtText.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txtText_KeyPress);
			this.txtText.KeyUp += new System.Windows.Forms.KeyEventHandler(this.txtText_KeyUp);
			// 
			// contextTextbox
			// 
			this.contextTextbox.MenuItems.Add(this.mnuTextboxCopy);
			this.contextTextbox.MenuItems.Add(this.mnuTextboxCut);
			this.contextTextbox.MenuItems.Add(this.mnuTextboxPaste);
			this.contextTextbox.MenuItems.Add(this.mnuTextboxDelete);
			this.contextTextbox.Popup += new System.EventHandler(this.contextTextbox_Popup);
			// 
			// mnuTextboxCopy
			// 
			this.mnuTextboxCopy.Text = "Copy";
			this.mnuTextboxCopy.Click += new System.EventHandler(this.mnuTextboxCopy_Click);
			// 
			// mnuTextboxCut
			// 
			this.mnuTextboxCut.Text = "Cut";
			this.mnuTextboxCut.Click += new System.EventHandler(this.mnuTextboxCut_Click);
			// 
			// mnuTextboxPaste
			// 
			this.mnuTextboxPaste.Text = "Paste";
			this.mnuTextboxPaste.Click += new System.EventHandler(this.mnuTextboxPaste_Click);
			// 
			// mnuTextboxDelete
			// 
			this.mnuTextboxDelete.Text = "Delete";
			this.mnuTextboxDelete.Click += new System.EventHandler(this.mnuTextboxDelete_Click);
			// 
			// inputPanel1
			// 
			this.inputPanel1.EnabledChanged += new System.EventHandler(this.inputPanel1_EnabledChanged_1);
			// 
			// pnlUpper
			// 
			this.pnlUpper.Controls.Add(this.hScroll);
			this.pnlUpper.Controls.Add(this.vScroll);
			this.pnlUpper.Controls.Add(this.pnlDesktop);
			this.pnlUpper.Size = new System.Drawing.Size(240, 180);
			// 
			// hScroll
			// 
			this.hScroll.BackColor = System.Drawing.Color.DarkGray;
			this.hScroll.Controls.Add(this.hCursor);
			this.hScroll.Location = new System.Drawing.Point(70, 108);
			this.hScroll.Size = new System.Drawing.Size(100, 24);
			// 
			// hCursor
			// 
			this.hCursor.Image = ((System.Drawing.Image)(resources.GetObject("hCursor.Image")));
			this.hCursor.Location = new System.Drawing.Point(56, 8);
			this.hCursor.Size = new System.Drawing.Size(12, 12);
			// 
			// vScroll
			// 
			this.vScroll.BackColor = System.Drawing.Color.DarkGray;
			this.vScroll.Controls.Add(this.vCursor);
			this.vScroll.Location = new System.Drawing.Point(150, 20);
			this.vScroll.Size = new System.Drawing.Size(26, 100);
			// 
			// vCursor
			// 
			this.vCursor.Image = ((System.Drawing.Image)(resources.GetObject("vCursor.Image")));
			this.vCursor.Location = new System.Drawing.Point(8, 56);
			this.vCursor.Size = new System.Drawing.Size(12, 12);
			// 
			// pnlDesktop
			// 
			this.pnlDesktop.ContextMenu = this.contextDesktop;
			this.pnlDesktop.Controls.Add(this.picDesktop);
			this.pnlDesktop.Location = new System.Drawing.Point(24, 32);
			this.pnlDesktop.Size = new System.Drawing.Size(112, 88);
			// 
			// picDesktop
			// 
			this.picDesktop.Location = new System.Drawing.Point(-70, -40);
			this.picDesktop.Size = new System.Drawing.Size(10, 10);
			// 
			// pnlSeparator
			// 
			this.pnlSeparator.BackColor = System.Drawing.Color.SteelBlue;
			this.pnlSeparator.Location = new System.Drawing.Point(0, 180);
			this.pnlSeparator.Size = new System.Drawing.Size(240, 6);
			// 
			// timer1
			// 
			this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
			// 
			// frmDesktop
			// 
			this.BackColor = System.Drawing.Color.DarkSeaGreen;
			this.ClientSize = new System.Drawing.Size(240, 300);
			this.Controls.Add(this.pnlSeparator);
			this.Controls.Add(this.pnlUpper);
			this.Controls.Add(this.txtText);
			this.Controls.Add(this.bar);
			this.Text = "J-Desktop";
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.frmDesktop_KeyDown);
			this.Load += new System.EventHandler(this.frmDesktop_Load);
			this.Closed += new System.EventHandler(this.frmDesktop_Closed);

		}

		/// <summary>
		/// The delegate is kept in a field so that frmDesktop_Closed can unsubscribe the same
		/// instance it subscribed.
		/// </summary>
		private System.EventHandler m_inputPanel1_EnabledChanged;	//A copy of this eventhandler is used and not a reference...

		private void frmDesktop_Load(object sender, System.EventArgs e)
		{
			// The connection must exist before SetDesktopSize runs, because SetDesktopSize writes
			// the size, colour, resize and orientation settings onto it.
			m_Connection = new Connection(Address, Port, Username, Password);

			picDesktop.MouseDown += new System.Windows.Forms.MouseEventHandler(this.picDesktop_MouseDown);
			picDesktop.MouseUp += new System.Windows.Forms.MouseEventHandler(this.picDesktop_MouseUp);
			picDesktop.KeyDown += new System.Windows.Forms.KeyEventHandler(this.frmDesktop_KeyDown);

			vScroll.MouseDown += new System.Windows.Forms.MouseEventHandler(this.vScroll_MouseDown);
			vScroll.Paint += new System.Windows.Forms.PaintEventHandler(this.vScroll_Paint);
			hScroll.MouseDown += new System.Windows.Forms.MouseEventHandler(this.hScroll_MouseDown);

			vScroll.MouseMove += new System.Windows.Forms.MouseEventHandler(this.vScroll_MouseMove);
			hScroll.Paint += new System.Windows.Forms.PaintEventHandler(this.hScroll_Paint);
			hScroll.MouseMove += new System.Windows.Forms.MouseEventHandler(this.hScroll_MouseMove);

			vCursor.MouseDown += new System.Windows.Forms.MouseEventHandler(this.vCursor_MouseDown);
			hCursor.MouseDown += new System.Windows.Forms.MouseEventHandler(this.hCursor_MouseDown);
			vCursor.MouseMove += new System.Windows.Forms.MouseEventHandler(this.vCursor_MouseMove);
			hCursor.MouseMove += new System.Windows.Forms.MouseEventHandler(this.hCursor_MouseMove);

			pnlSeparator.MouseDown += new System.Windows.Forms.MouseEventHandler(this.pnlSeparator_MouseDown);
			pnlSeparator.MouseMove += new System.Windows.Forms.MouseEventHandler(this.pnlSeparator_MouseMove);
			pnlSeparator.MouseUp += new System.Windows.Forms.MouseEventHandler(this.pnlSeparator_MouseUp);
			m_inputPanel1_EnabledChanged = new System.EventHandler(this.inputPanel1_EnabledChanged);
			inputPanel1.EnabledChanged += m_inputPanel1_EnabledChanged;

			// Runs before OpenSession, so those settings are already on the connection when the
			// session opens.
			SetDesktopSize(true);

			try
			{
				Cursor.Current = Cursors.WaitCursor;
				m_Connection.OpenSession();
				Cursor.Current = Cursors.Default;
			}
			catch(Exception ex)
			{
				Cursor.Current = Cursors.Default;
				MessageBox.Show("Failed to connect\n"+ex.Message, "Connection error", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
				// When the connection fails the form closes, and UpdateImage is skipped because
				// there is no image to show.
				Close();
				return;
			}

			UpdateImage(true);
		}



		/// <summary>
		/// Applies the display settings to the connection and picks one of two layouts. Example, a
		/// 640x480 portrait desktop with m_iUpperHeight 180: the scroll bars are 12 px wide,
		/// hScroll.Top is 168, pnlDesktop is 228x168, and the maxima become 480-168=312 vertically
		/// and 640-228=412 horizontally.
		/// </summary>
		private void SetDesktopSize(bool bResetScroll)
		{
			m_Connection.DesktopSize = DesktopSize;
			m_Connection.ServerResize = ServerResize;
			m_Connection.Colors = Colors;
			m_Connection.Landscape = Landscape;

			pnlUpper.Top = 0;
			pnlUpper.Left = 0;
			pnlDesktop.Top = 0;
			pnlDesktop.Left = 0;
			
			if (DesktopSize.Width == 240) {
				hScroll.Visible = false;
				vScroll.Visible = false;
				pnlSeparator.Width = pnlUpper.Width = pnlDesktop.Width =  picDesktop.Width = DesktopSize.Width;
				pnlUpper.Height = pnlDesktop.Height = picDesktop.Height = DesktopSize.Height;

			}	else {
				hScroll.Left = 0;
				hScroll.Height = 12;
				hScroll.Top =  m_iUpperHeight - hScroll.Height;
				hScroll.Width = 240;

				vScroll.Top = 0;
				vScroll.Width = 12;
				vScroll.Height = hScroll.Top;
				vScroll.Left = 240 - vScroll.Width;

				hCursor.Left = 0;
				hCursor.Top = 0;
				hCursor.Width = hCursor.Height = hScroll.Height;

				vCursor.Left = 0;
				vCursor.Top = 0;
				vCursor.Width = vCursor.Height = vScroll.Width;

				hScroll.Visible = true;
				vScroll.Visible = true;

				pnlDesktop.Width = 240 - vScroll.Width;
				pnlDesktop.Height = m_iUpperHeight - hScroll.Height;

				pnlUpper.Width = 240;
				pnlUpper.Height = m_iUpperHeight;

				picDesktop.Width = DesktopWidth;
				picDesktop.Height = DesktopHeight;
			}

			m_vScrollMaximum = DesktopHeight - pnlDesktop.Height;
			m_hScrollMaximum = DesktopWidth - pnlDesktop.Width;

			// A separator drag passes false. Only the viewport height changes during such a drag,
			// so only the vertical offset is clamped and the image repositioned.
			if (bResetScroll) 
			{
				m_vScrollValue = 0;
				m_hScrollValue = 0;
			}	
			else 
			{
				if (m_vScrollValue > m_vScrollMaximum) {
					m_vScrollValue = m_vScrollMaximum;
					UpdateImage(false);
				}
			}

			// The text box fills the space from below the separator to C_SCREEN_HEIGHT; with an
			// upper height of 180 it starts at 186 and is 86 px tall.
			pnlSeparator.Top = pnlUpper.Height;
			txtText.Top = pnlSeparator.Top + pnlSeparator.Height;
			txtText.Height = C_SCREEN_HEIGHT - txtText.Top;
		}

		public int DesktopWidth
		{
			get {return Landscape ? DesktopSize.Height : DesktopSize.Width;}
		}
		
		public int DesktopHeight
		{
			get {return Landscape ? DesktopSize.Width : DesktopSize.Height;}
		}

		/// <summary>
		/// The session's downloaded bytes are added to the saved total before the connection
		/// closes. The input panel handler is removed so later panel changes no longer reach this
		/// form.
		/// </summary>
		private void frmDesktop_Closed(object sender, System.EventArgs e)
		{
			inputPanel1.EnabledChanged -= m_inputPanel1_EnabledChanged;
			GlobalSettings.TotalSize += m_Connection.DownloadedSize;
			m_Connection.Close();
		}




		/// <summary>
		/// The press position is kept for picDesktop_MouseUp. A first press starts the hold count
		/// that turns a long press into a right-click; a press while a first tap is parked is the
		/// second tap of a double-click, so the parked tap stops waiting and the release sends it.
		/// </summary>
		private void picDesktop_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			m_mouseDownPos = new Point(e.X, e.Y);
			if (m_iClicks > 0) {
				timer1.Enabled = false;
				m_iClicks++;
			} else {
				m_iMilliseconds = 0;
				timer1.Enabled = true;
			}
		}


		/// <summary>
		/// Decides what a release means. A quick first tap is parked by setting m_iClicks to 1 and
		/// restarting the timer. If no second press comes within C_DBLTAP_INTERVAL, timer1_Tick
		/// calls this method again and it sends "L". If a second press comes first, m_iClicks
		/// reaches 2 and the release sends "D". A hold past C_RCLICK_TIME, or the pushed
		/// right-click button, sends "R".
		/// </summary>
		private void picDesktop_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			Point p = new Point(e.X, e.Y);
			string strSend = "";
			string strClickType = "";	//LClick,RClick,DClick
				
			int dx = System.Math.Abs(p.X-m_mouseDownPos.X);
			int dy = System.Math.Abs(p.Y-m_mouseDownPos.Y);

			// While a tap is pending, the timer's own call and a second tap take the click path
			// even if the stylus moved.
			if ((dx < C_DRAG_TOLERANCE && dy < C_DRAG_TOLERANCE) || (m_iClicks > 0)) 
			{
				timer1.Enabled = false;
				if (butRClick.Pushed || m_iMilliseconds > C_RCLICK_TIME) {
					strClickType = "R";
					m_mouseClickPos = m_mouseDownPos;
				} else if (butDClick.Pushed || m_iClicks>=2) {
					m_iClicks = 0;
					strClickType = "D";
				} else {
					if (m_iClicks == 0) {
						m_iClicks = 1;
						m_iMilliseconds = 0;
						timer1.Enabled = true;
						m_mouseClickPos = m_mouseDownPos;
						return;
					} else {
						m_iClicks = 0;
						m_iMilliseconds = 0;
						strClickType = "L";
					}					
				}
				// Example: a portrait left click at (10,255) sends "LC:00a0ff".
				strSend = string.Format(strClickType + "C:{0}", ConvertCoordinates(m_mouseDownPos));

			} 
			else 
			{		//DragDrop
				// A drag sends the start point and then the end point, 12 hex digits in all.
				strSend = string.Format("DD:{0}{1}", ConvertCoordinates(m_mouseDownPos), ConvertCoordinates(p));
			}

			RequestDesktop(strSend);
		
			butRClick.Pushed = false;
			butDClick.Pushed = false;
		}


		/// <summary>
		/// Encodes a picture point as six hex digits in desktop coordinates. In landscape the axes
		/// are rotated: with DesktopSize 320x240, the point (50,100) becomes x=320-100=220 and
		/// y=50, so the result is "0dc032".
		/// </summary>
		private string ConvertCoordinates(Point p)
		{
			if (Landscape) {
				return string.Format("{0}{1}", IntToHexInt3(DesktopSize.Width-p.Y), IntToHexInt3(p.X));
			} else {
				return string.Format("{0}{1}", IntToHexInt3(p.X), IntToHexInt3(p.Y));
			}
		}


		/// <summary>
		/// bFireSound makes the sound play only on the tick that crosses C_RCLICK_TIME, not on
		/// every later tick of a long hold.
		/// </summary>
		private void timer1_Tick(object sender, System.EventArgs e)
		{
			bool bFireSound = (m_iMilliseconds <= C_RCLICK_TIME);
			m_iMilliseconds += timer1.Interval;
			if (bFireSound && m_iMilliseconds > C_RCLICK_TIME) {
				Sound s = new Sound("J_Desktop.start.wav");
				s.Play();
			}
			// Sends the parked single tap once the double-tap window has passed, using the stored
			// press position.
			if (m_iClicks > 0 && m_iMilliseconds > C_DBLTAP_INTERVAL) {
				picDesktop_MouseUp(picDesktop, new MouseEventArgs(MouseButtons.Left, 1, m_mouseDownPos.X, m_mouseDownPos.Y, 0));
			}
		}


		private void RequestDesktop(string strSend)
		{
			RequestDesktop(strSend, null, false);
		}

		private void RequestDesktop(string strSend, bool bSendOnly)
		{
			RequestDesktop(strSend, null, bSendOnly);
		}

		/// <summary>
		/// The busy icon is painted with bar.Refresh before the blocking call, because the toolbar
		/// would not repaint while that call runs. A send-only request closes the form afterwards,
		/// and any failure shows the message and closes the form.
		/// </summary>
		private void RequestDesktop(string strSend, string strFileToSend, bool bSendOnly)
		{
			Cursor.Current = Cursors.WaitCursor;
			butLight.ImageIndex = 10;
			bar.Refresh();
			try
			{
				m_Connection.RequestDesktop(strSend, strFileToSend, bSendOnly);
				if (!bSendOnly) {
					UpdateImage(true);
				} else {
					Close();
				}
			}
			catch(Exception ex)
			{
				Cursor.Current = Cursors.Default;
				MessageBox.Show(ex.Message, "Desktop Request", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
				Close();
			}
			Cursor.Current = Cursors.Default;
			butLight.ImageIndex = 9;
		}


		/// <summary>
		/// The picture is moved, not redrawn: a negative Top and Left inside pnlDesktop expose the
		/// scrolled part. Without scroll bars the picture sits at the origin.
		/// </summary>
		private void UpdateImage(bool bAfterSubmit)
		{
			picDesktop.Image = m_Connection.DesktopImage;
			if (hScroll.Visible) 
			{
				picDesktop.Top = - m_vScrollValue;
				picDesktop.Left = - m_hScrollValue;
			} 
			else 
			{
				picDesktop.Top = 0;
				picDesktop.Left = 0;
			}
		}


		/// <summary>
		/// Pads to two lowercase hex digits; for example, 10 gives "0a", and values above 255 keep
		/// all their digits.
		/// </summary>
		private string IntToHexByte(int i)
		{
			string result = i.ToString("x");
			if (result.Length == 1) result = "0" + result;
			return result;
		}


		/// <summary>
		/// Pads to at least three lowercase hex digits; for example, 255 gives "0ff". Values above
		/// 4095 produce more digits.
		/// </summary>
		private string IntToHexInt3(int i)
		{
			// A release outside the picture gives a negative value, which is sent as 0.
			if (i < 0) i = 0;
			string result = i.ToString("x");
			if (result.Length < 3) result = new String('0', 3-result.Length) + result;
			return result;
		}


		/// <summary>
		/// Maps a tap on the track to a cursor position and scroll value, and multiplies before
		/// dividing so that integer division keeps precision. Example: a 168 px track with a 12 px
		/// cursor leaves 156 px of travel; a tap at y=90 gives y=78, so the value is
		/// 78*312/156=156.
		/// </summary>
		private void vScroll_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			int y = e.Y - vCursor.Height;
			if (y < 0) y = 0;
			if (y > vScroll.Height - vCursor.Height) y = vScroll.Height - vCursor.Height;
			m_vScrollValue = y * m_vScrollMaximum / (vScroll.Height - vCursor.Height);
			vCursor.Top = y;
			vScroll.Refresh();
			UpdateImage(false);
		}


		private void hScroll_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			int x = e.X - hCursor.Width;
			if (x < 0) x = 0;
			if (x > hScroll.Width - hCursor.Width) x = hScroll.Width - hCursor.Width;
			m_hScrollValue = x * m_hScrollMaximum / (hScroll.Width - hCursor.Width);
			hCursor.Left = x;
			hScroll.Refresh();
			UpdateImage(false);
		}


		/// <summary>
		/// Moving repeats the press mapping, so the cursor and image follow the stylus.
		/// </summary>
		private void vScroll_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			vScroll_MouseDown(sender, e);
		}


		private void hScroll_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			hScroll_MouseDown(sender, e);
		}


		/// <summary>
		/// Cursor events give coordinates relative to the cursor, so its offset is added to convert
		/// them to track coordinates before reusing the track handler.
		/// </summary>
		private void vCursor_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			MouseEventArgs myE = new MouseEventArgs(e.Button, 0, e.X, e.Y + vCursor.Top, 0);
			vScroll_MouseDown(sender, myE);
		}


		private void hCursor_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			MouseEventArgs myE = new MouseEventArgs(e.Button, 0, e.X + hCursor.Left, e.Y, 0);
			hScroll_MouseDown(sender, myE);
		}


		private void vCursor_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			MouseEventArgs myE = new MouseEventArgs(e.Button, 0, e.X, e.Y + vCursor.Top, 0);
			vScroll_MouseDown(sender, myE);
		}


		private void hCursor_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{			
			MouseEventArgs myE = new MouseEventArgs(e.Button, 0, e.X + hCursor.Left, e.Y, 0);
			hScroll_MouseDown(sender, myE);
		}


		private void pnlSeparator_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			m_bDraggingSeparator = true;
		}

		private void pnlSeparator_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			m_bDraggingSeparator = false;
		}


		private void pnlSeparator_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if (m_bDraggingSeparator) 
			{
				// e.Y is relative to the separator, so the new height is its top plus the drag
				// offset, kept between C_MIN_UPPER_HEIGHT and C_MAX_UPPER_HEIGHT.
				m_iUpperHeight = pnlSeparator.Top + e.Y;
				if (m_iUpperHeight > C_MAX_UPPER_HEIGHT) m_iUpperHeight = C_MAX_UPPER_HEIGHT;
				if (m_iUpperHeight < C_MIN_UPPER_HEIGHT) m_iUpperHeight = C_MIN_UPPER_HEIGHT;
				SetDesktopSize(false);
			}
		}

		/// <summary>
		/// When the input panel opens, the text box moves up to top 100 and comes to the front so
		/// it stays visible above the panel. When the panel closes, the text box returns below the
		/// separator. Leaving keyboard mode this way also ends that mode and discards the composed
		/// key names.
		/// </summary>
		private void inputPanel1_EnabledChanged(object sender, System.EventArgs e)
		{
			if (Visible) 
			{
				if (inputPanel1.Enabled) 
				{
					txtText.Top = 100;
					txtText.BringToFront();
					txtText.Height = 190 - txtText.Top;
				}
				else
				{
					//Restores prestate:
					txtText.Top = pnlSeparator.Top + pnlSeparator.Height;
					txtText.Height = C_SCREEN_HEIGHT - txtText.Top;
					if (butKeyboard.Pushed) {
						butKeyboard.Pushed = false;
						txtText.Text = "";
					}
				}
			}

		}

		/// <summary>
		/// Text is sent encoded with "ST:". In security mode a newline is appended, and afterwards
		/// the button is released and the text cleared. The security toggle masks the text box and
		/// makes it single-line. Releasing the keyboard toggle sends the composed key names with
		/// "KS:" and hides the input panel, ignoring any error from doing so.
		/// </summary>
		private void bar_ButtonClick(object sender, System.Windows.Forms.ToolBarButtonClickEventArgs e)
		{
			if (e.Button == butRefresh) 
			{
				RequestDesktop("RD");
			} 
			else if (e.Button == butSendText) 
			{
				string send = txtText.Text;
				if (butSecurity.Pushed) send += "\n";
				send = string.Format("ST:{0}", m_Connection.EncodeString(send));
				RequestDesktop(send);
				if (butSecurity.Pushed) {
					butSecurity.Pushed = false;
					txtText.Text = "";
				}
			} 
			else if (e.Button == butSecurity) 
			{
				txtText.PasswordChar = butSecurity.Pushed ? '*' : '\0';
				txtText.Multiline = !butSecurity.Pushed;
			}
			else if (e.Button == butKeyboard) 
			{
				if (butKeyboard.Pushed) 
				{
					txtText.Text = "";
					txtText.Focus();
				} 
				else 
				{
					if (txtText.Text != "") {
						string send = string.Format("KS:{0}", txtText.Text);
						RequestDesktop(send);
						txtText.Text = "";
					}
					try
					{
						inputPanel1.Enabled = false;
					} 
					catch {}
				}
			}
		}

		/// <summary>
		/// The report dialog may reset the counters, so both values are read back from it after it
		/// closes. The session's part stays out of the saved total, which frmDesktop_Closed adds.
		/// </summary>
		private void mnuDownloaded_Click(object sender, System.EventArgs e)
		{
			frmReport frm = new frmReport();
			frm.DownloadedSize = m_Connection.DownloadedSize;
			frm.TotalSize = GlobalSettings.TotalSize + m_Connection.DownloadedSize;
			frm.GlobalSettings = GlobalSettings;
			frm.ShowDialog();
			GlobalSettings.TotalSize = frm.TotalSize - frm.DownloadedSize;
			m_Connection.DownloadedSize = frm.DownloadedSize;
			frm.Dispose();
		}

		/// <summary>
		/// In keyboard mode each key is appended to the text box as a name, joined with "+". For
		/// example, pressing Ctrl then C gives "LCtrl+C", which bar_ButtonClick sends when the
		/// keyboard button is released.
		/// </summary>
		private void txtText_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			if (e.KeyCode == Keys.F23) {
				//Begin op PDA slechts 3 knippen =(
				picDesktop.Focus();
				e.Handled = true;
				return;
			} else if (butKeyboard.Pushed) 
			{
				string strToSend = "";
				switch (e.KeyCode) 
				{
					case Keys.Back:
						strToSend =  "BkSpace"; break;
					case Keys.Tab:
						strToSend = "Tab"; break;
					case Keys.Enter:
						strToSend = "Enter"; break;
					case Keys.ControlKey:
						strToSend = "LCtrl"; break;
					case Keys.RControlKey:
						strToSend = "RCtrl"; break;
					case Keys.ShiftKey:
						strToSend = "LShift"; break;
					case Keys.Menu:
						strToSend = "LAlt"; break;
					case Keys.CapsLock:
						strToSend = "Caps"; break;
					case Keys.Up:
						strToSend = "Up"; break;
					case Keys.Down:
						strToSend = "Down"; break;
					case Keys.Left:
						strToSend = "Left"; break;
					case Keys.Right:
						strToSend = "Right"; break;
					default:
						strToSend = e.KeyCode.ToString(); break;
						
				}				
				
				if (txtText.Text.Length > 0) strToSend = "+" + strToSend;
				txtText.Text += strToSend;
				
				e.Handled = true; //true prevents beeptone (plus in keypress overige input removal
			}
		}

		/// <summary>
		/// Marks the key as handled in keyboard mode, so the typed character is not also inserted
		/// into the text box.
		/// </summary>
		private void txtText_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			e.Handled = butKeyboard.Pushed;
		}

		private void txtText_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			e.Handled = butKeyboard.Pushed;
		}

		private void mnuDownloadFile_Click(object sender, System.EventArgs e)
		{
			RequestDesktop("DF");
		}
		private void mnuDownloadZipped_Click(object sender, System.EventArgs e)
		{
			RequestDesktop("DZ");
		}




		private void mnuTaskManager_Click(object sender, System.EventArgs e)
		{
			RequestDesktop("TM");
		}

		private void mnuSelectAll_Click(object sender, System.EventArgs e)
		{
			RequestDesktop("SA");	
		}

		private void mnuPasteAll_Click(object sender, System.EventArgs e)
		{
			RequestDesktop("PA");		
		}

		private void mnuDeleteAll_Click(object sender, System.EventArgs e)
		{
			RequestDesktop("DA");
		}

		private void mnuCutAll_Click(object sender, System.EventArgs e)
		{
			RequestDesktop("CA");
		}

		private void mnuCopyAll_Click(object sender, System.EventArgs e)
		{
			RequestDesktop("YA");
		}

		private	void mnuSendClipboard_Click(object sender, System.EventArgs e)
		{
			string strSend = string.Format("TC:{0}", m_Connection.EncodeString(txtText.Text));
			RequestDesktop(strSend);
		}

		/// <summary>
		/// The text is read only after RequestDesktop returns, by which time the connection holds
		/// the reply.
		/// </summary>
		private void mnuGetClipboard_Click(object sender, System.EventArgs e)
		{
			RequestDesktop("GC");
			txtText.Text = m_Connection.Text;
		}


		private void OnProgramClick(object sender, System.EventArgs e)
		{
			MenuItemEventAdapter mi = (MenuItemEventAdapter)sender;
			RequestDesktop("WC:" + mi.Tag);
		}

		/// <summary>
		/// Arrow keys scroll by a shrinking step. Example, moving right from 0 with a maximum of
		/// 412: the first step is 61 (412*0.15 truncated), the next is 52 ((412-61)*0.15), and a
		/// step never drops below 4. The result is clamped to the range 0 to the maximum.
		/// </summary>
		private void frmDesktop_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Right) 
			{
				int delta = (int)((m_hScrollMaximum - m_hScrollValue) * C_SCROLL_SPEED);
				if (delta < C_SCROLL_MIN) delta = C_SCROLL_MIN;
				m_hScrollValue += delta;
				if (m_hScrollValue >= m_hScrollMaximum) m_hScrollValue = m_hScrollMaximum;
				UpdateImage(false);

			} 
			else if (e.KeyCode == Keys.Left)
			{
				int delta = (int)(m_hScrollValue * C_SCROLL_SPEED);
				if (delta < C_SCROLL_MIN) delta = C_SCROLL_MIN;
				m_hScrollValue -= delta;
				if (m_hScrollValue <  0) m_hScrollValue = 0;
				UpdateImage(false);
			} 
			else if (e.KeyCode == Keys.Up)
			{
				int delta = (int)(m_vScrollValue * C_SCROLL_SPEED);
				if (delta < C_SCROLL_MIN) delta = C_SCROLL_MIN;
				m_vScrollValue -= delta;
				if (m_vScrollValue < 0) m_vScrollValue = 0;
				UpdateImage(false);
			} 
			else if (e.KeyCode == Keys.Down)
			{
				int delta = (int)((m_vScrollMaximum - m_vScrollValue) * C_SCROLL_SPEED);
				if (delta < C_SCROLL_MIN) delta = C_SCROLL_MIN;
				m_vScrollValue += delta;
				if (m_vScrollValue >= m_vScrollMaximum) m_vScrollValue = m_vScrollMaximum;
				UpdateImage(false);
			}
		}

		private void mnuHelp_Click(object sender, System.EventArgs e)
		{
			frmHelp frm = new frmHelp();
			frm.ShowDialog();
			frm.Dispose();
			frm = null;
		}

		private void vScroll_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			e.Graphics.DrawRectangle(m_Pen, vScroll.ClientRectangle);
		}

		/// <summary>
		/// The rectangle is one pixel smaller than the panel, so its right and bottom border lines
		/// fall inside the panel.
		/// </summary>
		private void hScroll_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			Rectangle r = new Rectangle(0,0,hScroll.Width-1,hScroll.Height-1);
			e.Graphics.DrawRectangle(m_Pen, r);
		}

		/// <summary>
		/// Cuts the whole text, not only the selection.
		/// </summary>
		private void mnuTextboxCut_Click(object sender, System.EventArgs e)
		{
			Clipboard.SetData(txtText.Text);
			txtText.Text = "";
		}

		/// <summary>
		/// Inserts the clipboard text at the caret and puts the caret back at the start of the
		/// inserted text.
		/// </summary>
		private void mnuTextboxPaste_Click(object sender, System.EventArgs e)
		{
			if (Clipboard.IsDataAvailable) {
				int selStart = txtText.SelectionStart;
				txtText.Text = txtText.Text.Substring(0, selStart) +
					Clipboard.GetData() +
					txtText.Text.Substring(selStart);
				txtText.SelectionStart = selStart;
			}
		}

		private void mnuTextboxDelete_Click(object sender, System.EventArgs e)
		{
			txtText.Text = "";
		}

		private void mnuTextboxCopy_Click(object sender, System.EventArgs e)
		{
			Clipboard.SetData(txtText.Text);
		}

		/// <summary>
		/// Paste is enabled only when clipboard data exists; the other items are enabled only when
		/// the text box is not empty.
		/// </summary>
		private void contextTextbox_Popup(object sender, System.EventArgs e)
		{
			mnuTextboxPaste.Enabled = Clipboard.IsDataAvailable;
			mnuTextboxCopy.Enabled = mnuTextboxCut.Enabled = mnuTextboxDelete.Enabled = (txtText.Text.Length > 0);
		}

		/// <summary>
		/// A send-only request: RequestDesktop closes the form after sending it.
		/// </summary>
		private void mnuLockDesktop_Click(object sender, System.EventArgs e)
		{
			RequestDesktop("SS", true);
		}

		private void mnuUploadFile_Click(object sender, System.EventArgs e)
		{
			if (openFileDialog1.ShowDialog() == DialogResult.OK) 
			{
				string strFilename = System.IO.Path.GetFileName(openFileDialog1.FileName);
				// Only the file name goes in the command; the full path is passed so the
				// connection can send the file's content.
				RequestDesktop("SF:" + strFilename, openFileDialog1.FileName, false);
			}
		}

		/// <summary>
		/// Showing or hiding the input panel can throw, and any such error is ignored.
		/// </summary>
		private void txtText_GotFocus(object sender, System.EventArgs e)
		{
			try
			{
				inputPanel1.Enabled = true;
			}
			catch {}	//Do nothing...
		}

		private void txtText_LostFocus(object sender, System.EventArgs e)
		{
			try
			{
				inputPanel1.Enabled = false;
			}
			catch {}	//Do nothing...
		}

		/// <summary>
		/// Runs alongside inputPanel1_EnabledChanged on every change of the panel's state and moves
		/// focus to the text box unless it already has focus.
		/// </summary>
		private void inputPanel1_EnabledChanged_1(object sender, System.EventArgs e)
		{
			if (!txtText.Focused) txtText.Focus();
		}

	}
}
