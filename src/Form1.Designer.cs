using System;
using System.ComponentModel;
using System.Collections.Concurrent;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;
namespace apcdemo
{
	public partial class Form1 : System.Windows.Forms.Form
	{
		static private ReaderWriterLockSlim global_worker_rwlock;

		static private Thread proxy_detect_thread;
		static private Thread fs_crawl_thread;
		static private Thread cloud_check_thread;
		static private Thread cloud_recheck_thread;
		static private String finish_text;
		static private String status_text;
		static private String scan_dir;
		static private bool scan_stop;
		static private int files_scanned, files_total, files_clean, files_infected, files_unknown, files_rechecked;
		static private int uploads_requested, uploads_started, uploads_finished, uploads_failed, uploads_aborted;
		static private ConcurrentQueue<String> file_queue;
		static private ConcurrentQueue<String> dir_queue;
		static private ConcurrentQueue<Hashtable> result_queue;
		static private ConcurrentQueue<String> recheck_queue;
		static private Hashtable file_hash;
		static private Hashtable file_size;
		static private Hashtable file_lvitem;
		static private Hashtable file_upload_retries;
		static private Hashtable file_recheck_retries;
		static private Hashtable file_recheck_time;

		#region Controls Initialization
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;

		private System.Windows.Forms.Panel panel_banner;
		private System.Windows.Forms.GroupBox group_box_scan_details;
		private System.Windows.Forms.Label label_files_clean;
		private System.Windows.Forms.Label label_files_clean_text;
		private System.Windows.Forms.Label label_files_infected;
		private System.Windows.Forms.Label label_files_infected_text;
		private System.Windows.Forms.Label label_files_unknown;
		private System.Windows.Forms.Label label_files_unknown_text;
		private System.Windows.Forms.GroupBox group_box_upload_details;
		private System.Windows.Forms.Label label_uploads_running;
		private System.Windows.Forms.Label label_uploads_running_text;
		private System.Windows.Forms.Label label_uploads_finished;
		private System.Windows.Forms.Label label_uploads_finished_text;
		private System.Windows.Forms.Label label_files_rechecked;
		private System.Windows.Forms.Label label_files_rechecked_text;
		private System.Windows.Forms.Label label_status;
		private System.Windows.Forms.ProgressBar progress_bar;
		private System.Windows.Forms.Button button;
		private System.Windows.Forms.ListView list_view;
		private System.Windows.Forms.ColumnHeader column_header_name;
		private System.Windows.Forms.ColumnHeader column_header_category;
		private System.Windows.Forms.ColumnHeader column_header_hash;
		private System.Windows.Forms.ColumnHeader column_header_upload;
		private System.Windows.Forms.ColumnHeader column_header_status;
		private System.Windows.Forms.Timer timer_update_gui;
		private System.Windows.Forms.ColumnHeader column_header_size;
		private System.Windows.Forms.ColumnHeader column_header_retry;
		private System.Windows.Forms.Label label_uploads_requested_text;
		private System.Windows.Forms.Label label_uploads_requested;
		private System.Windows.Forms.Label label_uploads_failed_text;
		private System.Windows.Forms.Label label_uploads_failed;
		private System.Windows.Forms.ColumnHeader column_header_retries;
		private System.Windows.Forms.Panel panel_gradation;
		private System.Windows.Forms.ContextMenuStrip list_view_menu;
		private System.Windows.Forms.ToolStripMenuItem list_view_menu_copy_hash_info;
		private System.Windows.Forms.ToolStripMenuItem list_view_menu_copy_file_info;
		private System.Windows.Forms.ToolStripMenuItem list_view_menu_show_file_location;
		private System.Windows.Forms.ComboBox combo_box_auth_url;
		private System.Windows.Forms.LinkLabel label_link_about;
		private System.Windows.Forms.LinkLabel label_link_feedback;
		private System.Windows.Forms.Timer timer_detect_proxy;
		private System.Windows.Forms.FolderBrowserDialog folder_browser_dialog;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				try
				{
					free_resources();
				}
				finally
				{
					base.Dispose(true);
				}
			}
			else
			{
				base.Dispose(false);
			}
		}

        private void free_resources()
        {
            if (_apc_status.APC_SUCCESS != Module1.apc_uninitialize())
            {
                Logger.log_error("Failed to uninitialize the APC library");
            }
           
            if (components != null)
            {
                components.Dispose();
            }
        }

		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
            this.button = new System.Windows.Forms.Button();
            this.list_view = new System.Windows.Forms.ListView();
            this.column_header_name = new System.Windows.Forms.ColumnHeader();
            this.column_header_category = new System.Windows.Forms.ColumnHeader();
            this.column_header_hash = new System.Windows.Forms.ColumnHeader();
            this.column_header_upload = new System.Windows.Forms.ColumnHeader();
            this.column_header_status = new System.Windows.Forms.ColumnHeader();
            this.column_header_size = new System.Windows.Forms.ColumnHeader();
            this.column_header_retry = new System.Windows.Forms.ColumnHeader();
            this.column_header_retries = new System.Windows.Forms.ColumnHeader();
            this.list_view_menu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.list_view_menu_copy_hash_info = new System.Windows.Forms.ToolStripMenuItem();
            this.list_view_menu_copy_file_info = new System.Windows.Forms.ToolStripMenuItem();
            this.list_view_menu_show_file_location = new System.Windows.Forms.ToolStripMenuItem();
            this.folder_browser_dialog = new System.Windows.Forms.FolderBrowserDialog();
            this.progress_bar = new System.Windows.Forms.ProgressBar();
            this.label_files_clean_text = new System.Windows.Forms.Label();
            this.label_files_infected_text = new System.Windows.Forms.Label();
            this.label_files_unknown_text = new System.Windows.Forms.Label();
            this.group_box_scan_details = new System.Windows.Forms.GroupBox();
            this.label_files_rechecked = new System.Windows.Forms.Label();
            this.label_files_clean = new System.Windows.Forms.Label();
            this.label_files_infected = new System.Windows.Forms.Label();
            this.label_files_rechecked_text = new System.Windows.Forms.Label();
            this.label_files_unknown = new System.Windows.Forms.Label();
            this.label_uploads_finished = new System.Windows.Forms.Label();
            this.label_uploads_finished_text = new System.Windows.Forms.Label();
            this.label_uploads_running = new System.Windows.Forms.Label();
            this.label_uploads_running_text = new System.Windows.Forms.Label();
            this.label_status = new System.Windows.Forms.Label();
            this.panel_banner = new System.Windows.Forms.Panel();
            this.panel_gradation = new System.Windows.Forms.Panel();
            this.combo_box_auth_url = new System.Windows.Forms.ComboBox();
            this.timer_update_gui = new System.Windows.Forms.Timer(this.components);
            this.group_box_upload_details = new System.Windows.Forms.GroupBox();
            this.label_uploads_requested_text = new System.Windows.Forms.Label();
            this.label_uploads_requested = new System.Windows.Forms.Label();
            this.label_uploads_failed_text = new System.Windows.Forms.Label();
            this.label_uploads_failed = new System.Windows.Forms.Label();
            this.label_link_about = new System.Windows.Forms.LinkLabel();
            this.label_link_feedback = new System.Windows.Forms.LinkLabel();
            this.timer_detect_proxy = new System.Windows.Forms.Timer(this.components);
            this.list_view_menu.SuspendLayout();
            this.group_box_scan_details.SuspendLayout();
            this.panel_banner.SuspendLayout();
            this.group_box_upload_details.SuspendLayout();
            this.SuspendLayout();
            // 
            // button
            // 
            this.button.Enabled = false;
            this.button.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.button.Location = new System.Drawing.Point(520, 177);
            this.button.Margin = new System.Windows.Forms.Padding(3, 3, 3, 6);
            this.button.Name = "button";
            this.button.Size = new System.Drawing.Size(84, 23);
            this.button.TabIndex = 0;
            this.button.Text = "Cloud Scan";
            this.button.UseVisualStyleBackColor = true;
            this.button.Click += new System.EventHandler(this.button_Click);
            // 
            // list_view
            // 
            this.list_view.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.list_view.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.column_header_name,
            this.column_header_category,
            this.column_header_status,
            this.column_header_upload,
            this.column_header_hash,
            this.column_header_size,
            this.column_header_retry,
            this.column_header_retries});
            this.list_view.ContextMenuStrip = this.list_view_menu;
            this.list_view.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.list_view.FullRowSelect = true;
            this.list_view.GridLines = true;
            this.list_view.Location = new System.Drawing.Point(12, 212);
            this.list_view.Margin = new System.Windows.Forms.Padding(3, 6, 3, 3);
            this.list_view.Name = "list_view";
            this.list_view.Size = new System.Drawing.Size(592, 197);
            this.list_view.TabIndex = 3;
            this.list_view.UseCompatibleStateImageBehavior = false;
            this.list_view.View = System.Windows.Forms.View.Details;
            this.list_view.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.list_view_ColumnClick);
            this.list_view.ColumnWidthChanging += new System.Windows.Forms.ColumnWidthChangingEventHandler(this.list_view_ColumnWidthChanging);
            this.list_view.KeyDown += new System.Windows.Forms.KeyEventHandler(this.list_view_KeyDown);
            // 
            // column_header_name
            // 
            this.column_header_name.Text = "File Name";
            this.column_header_name.Width = 90;
            // 
            // column_header_category
            // 
            this.column_header_category.Text = "Category";
            this.column_header_category.Width = 70;
            // 
            // column_header_hash
            // 
            this.column_header_hash.Text = "Hash";
            this.column_header_hash.Width = 40;
            // 
            // column_header_upload
            // 
            this.column_header_upload.Text = "Upload";
            this.column_header_upload.Width = 70;
            // 
            // column_header_status
            // 
            this.column_header_status.Text = "Status";
            this.column_header_status.Width = 70;
            // 
            // column_header_size
            // 
            this.column_header_size.Text = "Size";
            this.column_header_size.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.column_header_size.Width = 70;
            // 
            // column_header_retry
            // 
            this.column_header_retry.Text = "Retry";
            this.column_header_retry.Width = 110;
            // 
            // column_header_retries
            // 
            this.column_header_retries.Text = "Retries";
            this.column_header_retries.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.column_header_retries.Width = 45;
            // 
            // list_view_menu
            // 
            this.list_view_menu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.list_view_menu_copy_hash_info,
            this.list_view_menu_copy_file_info,
            this.list_view_menu_show_file_location});
            this.list_view_menu.Name = "list_view_menu";
            this.list_view_menu.Size = new System.Drawing.Size(169, 70);
            this.list_view_menu.Opening += new System.ComponentModel.CancelEventHandler(this.list_view_menu_Opening);
            // 
            // list_view_menu_copy_hash_info
            // 
            this.list_view_menu_copy_hash_info.Image = ((System.Drawing.Image)(resources.GetObject("list_view_menu_copy_hash_info.Image")));
            this.list_view_menu_copy_hash_info.Name = "list_view_menu_copy_hash_info";
            this.list_view_menu_copy_hash_info.Size = new System.Drawing.Size(168, 22);
            this.list_view_menu_copy_hash_info.Text = "Copy hash info";
            this.list_view_menu_copy_hash_info.Click += new System.EventHandler(this.list_view_menu_copy_hash_info_Click);
            // 
            // list_view_menu_copy_file_info
            // 
            this.list_view_menu_copy_file_info.Image = ((System.Drawing.Image)(resources.GetObject("list_view_menu_copy_file_info.Image")));
            this.list_view_menu_copy_file_info.Name = "list_view_menu_copy_file_info";
            this.list_view_menu_copy_file_info.Size = new System.Drawing.Size(168, 22);
            this.list_view_menu_copy_file_info.Text = "Copy file info";
            this.list_view_menu_copy_file_info.Click += new System.EventHandler(this.list_view_menu_copy_file_info_Click);
            // 
            // list_view_menu_show_file_location
            // 
            this.list_view_menu_show_file_location.Image = ((System.Drawing.Image)(resources.GetObject("list_view_menu_show_file_location.Image")));
            this.list_view_menu_show_file_location.Name = "list_view_menu_show_file_location";
            this.list_view_menu_show_file_location.Size = new System.Drawing.Size(168, 22);
            this.list_view_menu_show_file_location.Text = "Show file location";
            this.list_view_menu_show_file_location.Click += new System.EventHandler(this.list_view_menu_show_file_location_Click);
            // 
            // folder_browser_dialog
            // 
            this.folder_browser_dialog.RootFolder = System.Environment.SpecialFolder.MyComputer;
            // 
            // progress_bar
            // 
            this.progress_bar.Location = new System.Drawing.Point(12, 177);
            this.progress_bar.Margin = new System.Windows.Forms.Padding(3, 6, 6, 6);
            this.progress_bar.Maximum = 0;
            this.progress_bar.Name = "progress_bar";
            this.progress_bar.Size = new System.Drawing.Size(499, 23);
            this.progress_bar.Step = 5;
            this.progress_bar.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
            this.progress_bar.TabIndex = 5;
            // 
            // label_files_clean_text
            // 
            this.label_files_clean_text.AutoSize = true;
            this.label_files_clean_text.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.label_files_clean_text.Location = new System.Drawing.Point(14, 22);
            this.label_files_clean_text.Name = "label_files_clean_text";
            this.label_files_clean_text.Size = new System.Drawing.Size(37, 13);
            this.label_files_clean_text.TabIndex = 11;
            this.label_files_clean_text.Text = "Clean:";
            // 
            // label_files_infected_text
            // 
            this.label_files_infected_text.AutoSize = true;
            this.label_files_infected_text.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.label_files_infected_text.Location = new System.Drawing.Point(14, 44);
            this.label_files_infected_text.Name = "label_files_infected_text";
            this.label_files_infected_text.Size = new System.Drawing.Size(49, 13);
            this.label_files_infected_text.TabIndex = 12;
            this.label_files_infected_text.Text = "Infected:";
            // 
            // label_files_unknown_text
            // 
            this.label_files_unknown_text.AutoSize = true;
            this.label_files_unknown_text.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.label_files_unknown_text.Location = new System.Drawing.Point(155, 22);
            this.label_files_unknown_text.Name = "label_files_unknown_text";
            this.label_files_unknown_text.Size = new System.Drawing.Size(56, 13);
            this.label_files_unknown_text.TabIndex = 13;
            this.label_files_unknown_text.Text = "Unknown:";
            // 
            // group_box_scan_details
            // 
            this.group_box_scan_details.BackColor = System.Drawing.SystemColors.Control;
            this.group_box_scan_details.Controls.Add(this.label_files_rechecked);
            this.group_box_scan_details.Controls.Add(this.label_files_clean);
            this.group_box_scan_details.Controls.Add(this.label_files_infected);
            this.group_box_scan_details.Controls.Add(this.label_files_rechecked_text);
            this.group_box_scan_details.Controls.Add(this.label_files_unknown);
            this.group_box_scan_details.Controls.Add(this.label_files_clean_text);
            this.group_box_scan_details.Controls.Add(this.label_files_infected_text);
            this.group_box_scan_details.Controls.Add(this.label_files_unknown_text);
            this.group_box_scan_details.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.group_box_scan_details.Location = new System.Drawing.Point(12, 72);
            this.group_box_scan_details.Margin = new System.Windows.Forms.Padding(6);
            this.group_box_scan_details.Name = "group_box_scan_details";
            this.group_box_scan_details.Size = new System.Drawing.Size(292, 66);
            this.group_box_scan_details.TabIndex = 16;
            this.group_box_scan_details.TabStop = false;
            this.group_box_scan_details.Text = "Scan details";
            // 
            // label_files_rechecked
            // 
            this.label_files_rechecked.AutoSize = true;
            this.label_files_rechecked.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.label_files_rechecked.Location = new System.Drawing.Point(226, 44);
            this.label_files_rechecked.Name = "label_files_rechecked";
            this.label_files_rechecked.Size = new System.Drawing.Size(13, 13);
            this.label_files_rechecked.TabIndex = 24;
            this.label_files_rechecked.Text = "0";
            // 
            // label_files_clean
            // 
            this.label_files_clean.AutoSize = true;
            this.label_files_clean.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.label_files_clean.Location = new System.Drawing.Point(69, 22);
            this.label_files_clean.Name = "label_files_clean";
            this.label_files_clean.Size = new System.Drawing.Size(13, 13);
            this.label_files_clean.TabIndex = 18;
            this.label_files_clean.Text = "0";
            // 
            // label_files_infected
            // 
            this.label_files_infected.AutoSize = true;
            this.label_files_infected.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.label_files_infected.Location = new System.Drawing.Point(69, 44);
            this.label_files_infected.Name = "label_files_infected";
            this.label_files_infected.Size = new System.Drawing.Size(13, 13);
            this.label_files_infected.TabIndex = 17;
            this.label_files_infected.Text = "0";
            // 
            // label_files_rechecked_text
            // 
            this.label_files_rechecked_text.AutoSize = true;
            this.label_files_rechecked_text.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.label_files_rechecked_text.Location = new System.Drawing.Point(155, 44);
            this.label_files_rechecked_text.Name = "label_files_rechecked_text";
            this.label_files_rechecked_text.Size = new System.Drawing.Size(65, 13);
            this.label_files_rechecked_text.TabIndex = 23;
            this.label_files_rechecked_text.Text = "Rescanned:";
            // 
            // label_files_unknown
            // 
            this.label_files_unknown.AutoSize = true;
            this.label_files_unknown.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.label_files_unknown.Location = new System.Drawing.Point(226, 22);
            this.label_files_unknown.Name = "label_files_unknown";
            this.label_files_unknown.Size = new System.Drawing.Size(13, 13);
            this.label_files_unknown.TabIndex = 16;
            this.label_files_unknown.Text = "0";
            // 
            // label_uploads_finished
            // 
            this.label_uploads_finished.AutoSize = true;
            this.label_uploads_finished.Location = new System.Drawing.Point(82, 44);
            this.label_uploads_finished.Name = "label_uploads_finished";
            this.label_uploads_finished.Size = new System.Drawing.Size(13, 13);
            this.label_uploads_finished.TabIndex = 22;
            this.label_uploads_finished.Text = "0";
            // 
            // label_uploads_finished_text
            // 
            this.label_uploads_finished_text.AutoSize = true;
            this.label_uploads_finished_text.Location = new System.Drawing.Point(14, 44);
            this.label_uploads_finished_text.Name = "label_uploads_finished_text";
            this.label_uploads_finished_text.Size = new System.Drawing.Size(49, 13);
            this.label_uploads_finished_text.TabIndex = 21;
            this.label_uploads_finished_text.Text = "Finished:";
            // 
            // label_uploads_running
            // 
            this.label_uploads_running.AutoSize = true;
            this.label_uploads_running.Location = new System.Drawing.Point(226, 22);
            this.label_uploads_running.Name = "label_uploads_running";
            this.label_uploads_running.Size = new System.Drawing.Size(13, 13);
            this.label_uploads_running.TabIndex = 20;
            this.label_uploads_running.Text = "0";
            // 
            // label_uploads_running_text
            // 
            this.label_uploads_running_text.AutoSize = true;
            this.label_uploads_running_text.Location = new System.Drawing.Point(170, 22);
            this.label_uploads_running_text.Name = "label_uploads_running_text";
            this.label_uploads_running_text.Size = new System.Drawing.Size(50, 13);
            this.label_uploads_running_text.TabIndex = 19;
            this.label_uploads_running_text.Text = "Running:";
            // 
            // label_status
            // 
            this.label_status.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.label_status.Location = new System.Drawing.Point(12, 150);
            this.label_status.Margin = new System.Windows.Forms.Padding(3);
            this.label_status.Name = "label_status";
            this.label_status.Size = new System.Drawing.Size(292, 14);
            this.label_status.TabIndex = 15;
            this.label_status.Text = "Initializing...";
            // 
            // panel_banner
            // 
            this.panel_banner.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(222)))), ((int)(((byte)(0)))), ((int)(((byte)(7)))));
            this.panel_banner.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("panel_banner.BackgroundImage")));
            this.panel_banner.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.panel_banner.Controls.Add(this.panel_gradation);
            this.panel_banner.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel_banner.Location = new System.Drawing.Point(0, 0);
            this.panel_banner.Name = "panel_banner";
            this.panel_banner.Size = new System.Drawing.Size(616, 60);
            this.panel_banner.TabIndex = 18;
            // 
            // panel_gradation
            // 
            this.panel_gradation.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.panel_gradation.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("panel_gradation.BackgroundImage")));
            this.panel_gradation.Location = new System.Drawing.Point(454, 0);
            this.panel_gradation.Name = "panel_gradation";
            this.panel_gradation.Size = new System.Drawing.Size(162, 60);
            this.panel_gradation.TabIndex = 0;
            // 
            // combo_box_auth_url
            // 
            this.combo_box_auth_url.BackColor = System.Drawing.SystemColors.Window;
            this.combo_box_auth_url.FormattingEnabled = true;
            this.combo_box_auth_url.Items.AddRange(new object[] {
            "https://auth.dev.apc.example",
            "https://auth.beta.apc.example",
            "https://auth.ci.apc.example",
            "https://auth.oe-dev.apc.example"});
            this.combo_box_auth_url.Location = new System.Drawing.Point(314, 147);
            this.combo_box_auth_url.Name = "combo_box_auth_url";
            this.combo_box_auth_url.Size = new System.Drawing.Size(290, 21);
            this.combo_box_auth_url.TabIndex = 20;
            // 
            // timer_update_gui
            // 
            this.timer_update_gui.Tick += new System.EventHandler(this.timer_update_gui_Tick);
            // 
            // group_box_upload_details
            // 
            this.group_box_upload_details.Controls.Add(this.label_uploads_requested_text);
            this.group_box_upload_details.Controls.Add(this.label_uploads_requested);
            this.group_box_upload_details.Controls.Add(this.label_uploads_failed_text);
            this.group_box_upload_details.Controls.Add(this.label_uploads_failed);
            this.group_box_upload_details.Controls.Add(this.label_uploads_finished_text);
            this.group_box_upload_details.Controls.Add(this.label_uploads_running_text);
            this.group_box_upload_details.Controls.Add(this.label_uploads_finished);
            this.group_box_upload_details.Controls.Add(this.label_uploads_running);
            this.group_box_upload_details.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.group_box_upload_details.Location = new System.Drawing.Point(314, 72);
            this.group_box_upload_details.Margin = new System.Windows.Forms.Padding(6);
            this.group_box_upload_details.Name = "group_box_upload_details";
            this.group_box_upload_details.Padding = new System.Windows.Forms.Padding(6);
            this.group_box_upload_details.Size = new System.Drawing.Size(290, 66);
            this.group_box_upload_details.TabIndex = 19;
            this.group_box_upload_details.TabStop = false;
            this.group_box_upload_details.Text = "Upload details";
            // 
            // label_uploads_requested_text
            // 
            this.label_uploads_requested_text.AutoSize = true;
            this.label_uploads_requested_text.Location = new System.Drawing.Point(14, 22);
            this.label_uploads_requested_text.Name = "label_uploads_requested_text";
            this.label_uploads_requested_text.Size = new System.Drawing.Size(62, 13);
            this.label_uploads_requested_text.TabIndex = 25;
            this.label_uploads_requested_text.Text = "Requested:";
            // 
            // label_uploads_requested
            // 
            this.label_uploads_requested.AutoSize = true;
            this.label_uploads_requested.Location = new System.Drawing.Point(82, 22);
            this.label_uploads_requested.Name = "label_uploads_requested";
            this.label_uploads_requested.Size = new System.Drawing.Size(13, 13);
            this.label_uploads_requested.TabIndex = 26;
            this.label_uploads_requested.Text = "0";
            // 
            // label_uploads_failed_text
            // 
            this.label_uploads_failed_text.AutoSize = true;
            this.label_uploads_failed_text.Location = new System.Drawing.Point(170, 44);
            this.label_uploads_failed_text.Name = "label_uploads_failed_text";
            this.label_uploads_failed_text.Size = new System.Drawing.Size(38, 13);
            this.label_uploads_failed_text.TabIndex = 23;
            this.label_uploads_failed_text.Text = "Failed:";
            // 
            // label_uploads_failed
            // 
            this.label_uploads_failed.AutoSize = true;
            this.label_uploads_failed.Location = new System.Drawing.Point(226, 44);
            this.label_uploads_failed.Name = "label_uploads_failed";
            this.label_uploads_failed.Size = new System.Drawing.Size(13, 13);
            this.label_uploads_failed.TabIndex = 24;
            this.label_uploads_failed.Text = "0";
            // 
            // label_link_about
            // 
            this.label_link_about.ActiveLinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(192)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.label_link_about.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.label_link_about.AutoEllipsis = true;
            this.label_link_about.AutoSize = true;
            this.label_link_about.BackColor = System.Drawing.Color.Transparent;
            this.label_link_about.DisabledLinkColor = System.Drawing.Color.Black;
            this.label_link_about.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label_link_about.LinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(157)))), ((int)(((byte)(0)))), ((int)(((byte)(5)))));
            this.label_link_about.Location = new System.Drawing.Point(572, 412);
            this.label_link_about.Margin = new System.Windows.Forms.Padding(0);
            this.label_link_about.Name = "label_link_about";
            this.label_link_about.Size = new System.Drawing.Size(35, 13);
            this.label_link_about.TabIndex = 21;
            this.label_link_about.TabStop = true;
            this.label_link_about.Text = "About";
            this.label_link_about.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.label_link_about.VisitedLinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(157)))), ((int)(((byte)(0)))), ((int)(((byte)(5)))));
            this.label_link_about.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.label_link_about_LinkClicked);
            // 
            // label_link_feedback
            // 
            this.label_link_feedback.ActiveLinkColor = System.Drawing.Color.White;
            this.label_link_feedback.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.label_link_feedback.AutoEllipsis = true;
            this.label_link_feedback.AutoSize = true;
            this.label_link_feedback.BackColor = System.Drawing.Color.Transparent;
            this.label_link_feedback.DisabledLinkColor = System.Drawing.Color.Black;
            this.label_link_feedback.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label_link_feedback.LinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(157)))), ((int)(((byte)(0)))), ((int)(((byte)(5)))));
            this.label_link_feedback.Location = new System.Drawing.Point(517, 412);
            this.label_link_feedback.Margin = new System.Windows.Forms.Padding(0);
            this.label_link_feedback.Name = "label_link_feedback";
            this.label_link_feedback.Size = new System.Drawing.Size(55, 13);
            this.label_link_feedback.TabIndex = 22;
            this.label_link_feedback.TabStop = true;
            this.label_link_feedback.Text = "Feedback";
            this.label_link_feedback.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.label_link_feedback.VisitedLinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(157)))), ((int)(((byte)(0)))), ((int)(((byte)(5)))));
            this.label_link_feedback.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.label_link_feedback_LinkClicked);
            // 
            // timer_detect_proxy
            // 
            this.timer_detect_proxy.Tick += new System.EventHandler(this.timer_detect_proxy_Tick);
            // 
            // Form1
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.ClientSize = new System.Drawing.Size(616, 429);
            this.Controls.Add(this.label_link_about);
            this.Controls.Add(this.combo_box_auth_url);
            this.Controls.Add(this.label_link_feedback);
            this.Controls.Add(this.list_view);
            this.Controls.Add(this.group_box_upload_details);
            this.Controls.Add(this.group_box_scan_details);
            this.Controls.Add(this.progress_bar);
            this.Controls.Add(this.button);
            this.Controls.Add(this.label_status);
            this.Controls.Add(this.panel_banner);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.KeyPreview = true;
            this.MinimumSize = new System.Drawing.Size(632, 467);
            this.Name = "Form1";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Dalrotia Protection Cloud Technical Preview";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Form1_FormClosing);
            this.SizeChanged += new System.EventHandler(this.Form1_SizeChanged);
            this.list_view_menu.ResumeLayout(false);
            this.group_box_scan_details.ResumeLayout(false);
            this.group_box_scan_details.PerformLayout();
            this.panel_banner.ResumeLayout(false);
            this.group_box_upload_details.ResumeLayout(false);
            this.group_box_upload_details.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

		}

		private void Form1_FormClosing(object sender, FormClosingEventArgs e)
		{
			set_scan_stop(true);
			while (proxy_detect_thread.IsAlive || fs_crawl_thread.IsAlive || cloud_check_thread.IsAlive || cloud_recheck_thread.IsAlive)
			{
				Thread.Sleep(10);
			}
		}

		private void Form1_SizeChanged(object sender, System.EventArgs e)
		{
			list_view.Columns[0].Width = list_view.Width - 25 - list_view.Columns[1].Width - list_view.Columns[2].Width - list_view.Columns[3].Width - list_view.Columns[4].Width - list_view.Columns[5].Width - list_view.Columns[6].Width - list_view.Columns[7].Width;
		}

		private void list_view_ColumnClick(object sender, ColumnClickEventArgs e)
		{
			// Set the ListViewItemSorter property to a new ListViewItemComparer 
			// object. Setting this property immediately sorts the 
			// ListView using the ListViewItemComparer object.
			list_view.ListViewItemSorter = new ListViewItemComparer(e.Column);
		}

		#endregion

		private void list_view_ColumnWidthChanging(object sender, ColumnWidthChangingEventArgs e)
		{
			if (e.ColumnIndex == 5 || e.ColumnIndex == 6 || e.ColumnIndex == 7)
			{
				e.NewWidth = 0;
				e.Cancel = true;
			}
		}

		private unsafe void button_Click(System.Object sender, System.EventArgs e)
		{
			if (!fs_crawl_thread.IsAlive && !cloud_check_thread.IsAlive && !cloud_recheck_thread.IsAlive)
			{
				if (folder_browser_dialog.ShowDialog() != DialogResult.OK)
				{
					return;
				}
				scan_dir = folder_browser_dialog.SelectedPath;
				button.Enabled = false;
				combo_box_auth_url.Enabled = false;
				Module1.apc_set_auth_url(combo_box_auth_url.Text);
				_apc_status apc_auth_result = Module1.apc_authenticate();
				if (apc_auth_result == _apc_status.APC_CLIENT_OUTDATED)
				{
					label_status.Text = "Client outdated: " + new String(Module1.apc_strerror(apc_auth_result));
					Logger.log_error("Client outdated: " + new String(Module1.apc_strerror(apc_auth_result)));
				}
				else if (_apc_status.APC_SUCCESS != apc_auth_result)
				{
					using (var custom_message_box = new CustomMessageBox("Server Error", "The client can not reach the Dalrotia cloud servers. Please check your internet connection and visit our status page for the latest status messages:", "error.png", "http://www.vendor.example/en/protection-cloud"))
					{
					}
					button.Enabled = true;
					combo_box_auth_url.Enabled = true;
					label_status.Text = "Error authenticating: " + new String(Module1.apc_strerror(apc_auth_result));
					Logger.log_error("Error authenticating: " + new String(Module1.apc_strerror(apc_auth_result)));
				}
				else
				{
					global_worker_rwlock.EnterWriteLock();
					scan_stop = false;
					finish_text = "Scan done!";
					status_text = "Preparing to scan...";
					files_total = 0;
					files_scanned = 0;
					files_clean = 0;
					files_infected = 0;
					files_unknown = 0;
					files_rechecked = 0;
					uploads_requested = 0;
					uploads_started = 0;
					uploads_finished = 0;
					uploads_failed = 0;
					uploads_aborted = 0;
					global_worker_rwlock.ExitWriteLock();
					file_queue = new ConcurrentQueue<String>();
					dir_queue = new ConcurrentQueue<String>();
					result_queue = new ConcurrentQueue<Hashtable>();
					recheck_queue = new ConcurrentQueue<String>();
					file_hash.Clear();
					file_size.Clear();
					file_lvitem.Clear();
					file_upload_retries.Clear();
					file_recheck_retries.Clear();
					file_recheck_time.Clear();
					this.progress_bar.Minimum = 0;
					this.progress_bar.Maximum = 0;
					this.progress_bar.Value = 0;
					this.list_view.Items.Clear();
					this.list_view.ListViewItemSorter = null;
					this.button.Text = "Stop Scan";
					this.button.Enabled = true;
					fs_crawl_thread = new Thread(new ThreadStart(fs_index_worker));
					fs_crawl_thread.Priority = ThreadPriority.Lowest;
					fs_crawl_thread.Name = "FSystem Index";
					fs_crawl_thread.Start();
					cloud_check_thread = new Thread(new ThreadStart(cloud_check_worker));
					cloud_check_thread.Priority = ThreadPriority.Lowest;
					cloud_check_thread.Name = "Cloud Check";
					cloud_check_thread.Start();
					cloud_recheck_thread = new Thread(new ThreadStart(cloud_recheck_worker));
					cloud_recheck_thread.Priority = ThreadPriority.Lowest;
					cloud_recheck_thread.Name = "Cloud ReCheck";
					cloud_recheck_thread.Start();
					timer_update_gui.Start();
				}
			}
			else
			{
				button.Enabled = false;
				Logger.log_info("Scan stop requested!");
				set_finish_text("Scan stopped!");
				set_scan_stop(true);
			}
		}

		private void timer_detect_proxy_Tick(System.Object sender, System.EventArgs e)
		{
			timer_detect_proxy.Stop();
			if (proxy_detect_thread.IsAlive)
			{
				timer_detect_proxy.Start();
			}
			else
			{
				label_status.Text = "Ready to scan!";
				button.Enabled = true;
			}
		}

		private void timer_update_gui_Tick(System.Object sender, System.EventArgs e)
		{
			Hashtable item;
			String status_display;
			String[] path_parts;
			int i, j;
			timer_update_gui.Stop();
			bool is_fs_crawl_active = fs_crawl_thread.IsAlive;
			bool is_cloud_check_active = cloud_check_thread.IsAlive;
			bool is_cloud_recheck_active = cloud_recheck_thread.IsAlive;
			global_worker_rwlock.EnterReadLock();
			bool temp_scan_stop = scan_stop;
			int temp_files_scanned = files_scanned;
			int temp_files_total = files_total;
			int temp_files_unknown = files_unknown;
			int temp_files_clean = files_clean;
			int temp_files_infected = files_infected;
			int temp_files_rechecked = files_rechecked;
			int temp_uploads_requested = uploads_requested;
			int temp_uploads_finished = uploads_finished;
			int temp_uploads_running = (uploads_started - uploads_finished - uploads_aborted);
			int temp_uploads_failed = uploads_failed;
			String temp_finish_text = finish_text;
			String temp_status_text = status_text;
			global_worker_rwlock.ExitReadLock();
			label_files_unknown.Text = temp_files_unknown.ToString();
			label_files_clean.Text = temp_files_clean.ToString();
			label_files_infected.Text = temp_files_infected.ToString();
			label_files_rechecked.Text = temp_files_rechecked.ToString();
			label_uploads_requested.Text = temp_uploads_requested.ToString();
			label_uploads_running.Text = temp_uploads_running.ToString();
			label_uploads_finished.Text = temp_uploads_finished.ToString();
			label_uploads_failed.Text = temp_uploads_failed.ToString();
			int label_status_width = label_status.Size.Width;
			status_display = temp_status_text;
			if (TextRenderer.MeasureText(status_display, label_status.Font).Width > label_status_width)
			{
				String label_status_display_ellipsis = "...";
				String separator = System.IO.Path.DirectorySeparatorChar.ToString();
				path_parts = status_display.Split(System.IO.Path.DirectorySeparatorChar);
				if (path_parts.Length > 2)
				{
					for (i = 0; i < path_parts.Length - 1; ++i)
					{
						String shortened = path_parts[0];
						for (j = 1; j < i; ++j)
						{
							shortened = shortened + separator + path_parts[j];
						}
						shortened = shortened + separator + "..." + separator + path_parts[path_parts.Length - 1];
						if (TextRenderer.MeasureText(shortened, label_status.Font).Width >= label_status_width)
						{
							break;
						}
						else
						{
							label_status_display_ellipsis = shortened;
						}
					}
				}
				status_display = label_status_display_ellipsis;
			}
			label_status.Text = status_display;
			if (!is_fs_crawl_active)
			{
				if (progress_bar.Maximum < temp_files_total)
				{
					progress_bar.Maximum = temp_files_total;
				}
				if (progress_bar.Maximum < temp_files_scanned)
				{
					progress_bar.Maximum = temp_files_scanned;
				}
				if (!is_cloud_recheck_active)
				{
					progress_bar.Value = temp_files_scanned;
				}
				else
				{
					// recheck phase - bar needs to be full and "do the illusion of endless"
					progress_bar.Maximum = temp_files_scanned;
					progress_bar.Value = temp_files_scanned;
				}
			}
			list_view.BeginUpdate();
			while (!result_queue.IsEmpty)
			{
				result_queue.TryDequeue(out item);
				int type = (int)(item["type"]);
				ListViewItem list_view_item = (ListViewItem)(item["item"]);
				switch (type)
				{
					case 0:
						list_view.Items.Insert(0, list_view_item);
						break;
					case 1:
						list_view.Items.Add(list_view_item);
						break;
					case 2:
						list_view_item.SubItems[(int)(item["column"])].Text = (String)(item["text"]);
						break;
					case 3:
						list_view_item.BackColor = (Color)(item["color"]);
						break;
					case 4:
						if (list_view.ListViewItemSorter != null)
						{
							break;
						}
						list_view.Items.Remove(list_view_item);
						list_view.Items.Insert(0, list_view_item);
						break;
					case 5:
						if (list_view.ListViewItemSorter != null)
						{
							break;
						}
						list_view.Items.Remove(list_view_item);
						list_view.Items.Add(list_view_item);
						break;
					default:
						Logger.log_debug("Unknown LV update type: " + type);
						break;
				}
			}
			list_view.EndUpdate();
			if (is_fs_crawl_active || is_cloud_check_active || is_cloud_recheck_active)
			{
				timer_update_gui.Start();
			}
			else
			{
				label_status.Text = temp_finish_text;
				if (temp_scan_stop)
				{
					progress_bar.Value = 0;
				}
				else
				{
					progress_bar.Value = progress_bar.Maximum;
				}
				this.button.Text = "Cloud Scan";
				button.Enabled = true;
				combo_box_auth_url.Enabled = true;
			}
		}

		private void list_view_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.A && Control.ModifierKeys == Keys.Control)
			{
				Logger.log_debug("Ctrl+A pressed");
				foreach (ListViewItem list_view_item in list_view.Items)
				{
					list_view_item.Selected = true;
				}
			}
			if (e.KeyCode == Keys.C && Control.ModifierKeys == Keys.Control)
			{
				Logger.log_debug("Ctrl+C pressed");
				list_view_menu_copy_file_info_Click(sender, e);
			}
			if (e.KeyCode == Keys.H && Control.ModifierKeys == Keys.Control)
			{
				Logger.log_debug("Ctrl+H pressed");
				list_view_menu_copy_hash_info_Click(sender, e);
			}
		}

		private void list_view_menu_Opening(object sender, CancelEventArgs e)
		{
			if (list_view.SelectedItems.Count == 0)
			{
				e.Cancel = true;
			}
		}

		private void list_view_menu_copy_hash_info_Click(object sender, EventArgs e)
		{
			String clipboard_text = "";
			foreach (ListViewItem list_view_item in list_view.SelectedItems)
			{
				clipboard_text = clipboard_text + list_view_item.SubItems[4].Text + "\n";
			}
			try
			{
				Clipboard.SetDataObject(clipboard_text, true);
			}
			catch (Exception ex)
			{
				Logger.log_warning("Error copying to clipboard: " + ex.Message);
			}
		}

		private void list_view_menu_copy_file_info_Click(object sender, EventArgs e)
		{
			String clipboard_text = "";
			foreach (ListViewItem list_view_item in list_view.SelectedItems)
			{
				Queue queue = new Queue();
				foreach (ListViewItem.ListViewSubItem list_view_subitem in list_view_item.SubItems)
				{
					queue.Enqueue(list_view_subitem.Text);
				}
				clipboard_text += string.Join(", ", queue.ToArray()) + "\n";
			}
			try
			{
				Clipboard.SetDataObject(clipboard_text, true);
			}
			catch (Exception ex)
			{
				Logger.log_warning("Error copying to clipboard: " + ex.Message);
			}
		}

		private void label_link_feedback_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			open_on_desktop("http://www.vendor.example/protection-cloud-feedback");
		}

		private void label_link_about_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			open_on_desktop("http://www.vendor.example/en/protection-cloud#tab2");
		}

		public static unsafe int check_status_cb(_apc_file_info* fi, _apc_hash_status status, _apc_hash_category category, _apc_hash_info* info, uint retry, void* user_data)
		{
			String filename = new String(fi->filename);
			Logger.log_trace("Check status " + Convert.ToString((int)(status)) + ": " + filename);
			if (get_scan_stop())
			{
				Logger.log_debug("Check status aborted: " + filename);
				return 1; //cancel
			}
			global_worker_rwlock.EnterWriteLock();
			files_scanned++;
			status_text = filename;
			global_worker_rwlock.ExitWriteLock();
			if (status == _apc_hash_status.APC_HINFO_FILTERED)
			{
				return 0; //continue
			}
			if (category == _apc_hash_category.APC_CAT_UNKNOWN && status != _apc_hash_status.APC_HINFO_UPLOADABLE && retry > 60)
			{
				return 0;//continue
			}
			global_worker_rwlock.EnterWriteLock();
			switch (category)
			{
				case _apc_hash_category.APC_CAT_UNKNOWN:
					files_unknown++;
					if (status == _apc_hash_status.APC_HINFO_UPLOADABLE)
					{
						uploads_requested++;
					}
					break;
				case _apc_hash_category.APC_CAT_GOODWARE:
					files_clean++;
					break;
				default:
					files_infected++;
					break;
			}
			global_worker_rwlock.ExitWriteLock();
			byte[] hash = new byte[32];
			for (int i = 0; i < hash.Length; ++i)
			{
				hash[i] = fi->hash[i];
			}
			String hash_hex = BitConverter.ToString(hash).Replace("-", "").ToLower();
			String size = Convert.ToString(fi->file_size);
			String category_string = new String(Module1.apc_category_name(category));
			String retry_string = DateTime.Now.ToString("H:mm:ss") + " + " + Convert.ToString(retry);
			if (category == _apc_hash_category.APC_CAT_UNKNOWN)
			{
				if (status == _apc_hash_status.APC_HINFO_UPLOADABLE)
				{
					retry_string = Convert.ToString(retry);
				}
			}
			else if (category == _apc_hash_category.APC_CAT_MALWARE)
			{
				category_string = "SUSPICIOUS";
			}
			ListViewItem item = new ListViewItem(filename);
			string[] empty_subitems = { "", "", "", "", "", "", "" };
			item.SubItems.AddRange(empty_subitems);
			switch (category)
			{
				case _apc_hash_category.APC_CAT_UNKNOWN:
					item.BackColor = Color.LightYellow;
					break;
				case _apc_hash_category.APC_CAT_GOODWARE:
					item.BackColor = Color.LightGreen;
					break;
				default:
					item.BackColor = Color.LightPink;
					break;
			}
			item.SubItems[1].Text = category_string;
			switch (status)
			{
				case _apc_hash_status.APC_HINFO_READY:
					item.SubItems[2].Text = "OK";
					item.SubItems[3].Text = "No";
					break;
				case _apc_hash_status.APC_HINFO_PROCESSED:
					item.SubItems[2].Text = "Processed";
					item.SubItems[3].Text = "No";
					break;
				case _apc_hash_status.APC_HINFO_UPLOADABLE:
					item.SubItems[2].Text = "Uploadable";
					item.SubItems[3].Text = "Requested";
					break;
				case _apc_hash_status.APC_HINFO_FILTERED:
					item.SubItems[2].Text = "Filtered";
					item.SubItems[3].Text = "No";
					break;
				default:
					item.SubItems[2].Text = "Unknown!!!";
					item.SubItems[3].Text = "No";
					break;
			}
			item.SubItems[4].Text = hash_hex;
			item.SubItems[5].Text = size;
			item.SubItems[6].Text = retry_string;
			item.SubItems[7].Text = "0";
			Hashtable queue_content = new Hashtable();
			if (category != _apc_hash_category.APC_CAT_GOODWARE)
			{
				queue_content.Add("type", 0);
			}
			else
			{
				queue_content.Add("type", 1);
			}
			queue_content.Add("item", item);
			result_queue.Enqueue(queue_content);
			if (category == _apc_hash_category.APC_CAT_UNKNOWN)
			{
				// scan was successful, but the hash is not known in the cloud
				if (!file_hash.ContainsKey(filename))
				{
					file_hash.Add(filename, hash);
				}
				if (!file_size.ContainsKey(filename))
				{
					file_size.Add(filename, (long)fi->file_size);
				}
				if (!file_lvitem.ContainsKey(filename))
				{
					file_lvitem.Add(filename, item);
				}
				if (!file_upload_retries.ContainsKey(filename))
				{
					file_upload_retries.Add(filename, 0);
				}
				if (!file_recheck_retries.ContainsKey(filename))
				{
					file_recheck_retries.Add(filename, 0);
				}
				if (!file_recheck_time.ContainsKey(filename))
				{
					file_recheck_time.Add(filename, (new DateTime(0)).AddSeconds(retry + 1));
				}
				if (status == _apc_hash_status.APC_HINFO_PROCESSED && retry < 60)
				{
					// scan returned processed info, we should recheck again until the end of the retry time
					file_recheck_time[filename] = DateTime.Now.AddSeconds(retry + 1);
					Logger.log_debug("Check queuing known file for recheck: " + filename);
					recheck_queue.Enqueue(filename);
				}
			}
			return 0;
		}

		public static unsafe int recheck_status_cb(_apc_file_info* fi, _apc_hash_status status, _apc_hash_category category, _apc_hash_info* info, uint retry, void* user_data)
		{
			String filename = new String(fi->filename);
			Logger.log_trace("ReCheck status " + Convert.ToString((int)(status)) + ": " + filename);
			if (get_scan_stop())
			{
				Logger.log_debug("ReCheck status aborted: " + filename);
				return 1; //cancel
			}
			String category_string = new String(Module1.apc_category_name(category));
			String retry_string = DateTime.Now.ToString("H:mm:ss") + " + " + Convert.ToString(retry);
			if (category == _apc_hash_category.APC_CAT_MALWARE)
			{
				category_string = "SUSPICIOUS";
			}
			global_worker_rwlock.EnterWriteLock();
			switch (category)
			{
				case _apc_hash_category.APC_CAT_UNKNOWN:
					break;
				case _apc_hash_category.APC_CAT_GOODWARE:
					files_rechecked++;
					files_clean++;
					files_unknown--;
					break;
				default:
					files_rechecked++;
					files_infected++;
					files_unknown--;
					break;
			}
			global_worker_rwlock.ExitWriteLock();
			if (category == _apc_hash_category.APC_CAT_UNKNOWN)
			{
				if (file_recheck_time.ContainsKey(filename))
				{
					Logger.log_debug("ReCheck requeuing for recheck: " + filename);
					file_recheck_time[filename] = DateTime.Now.AddSeconds(retry + 1);
					recheck_queue.Enqueue(filename);
				}
				else
				{
					Logger.log_error("ReCheck time key not found: " + filename);
				}
			}
			if (file_lvitem.ContainsKey(filename))
			{
				Object file_list_item = file_lvitem[filename];
				if (category != _apc_hash_category.APC_CAT_UNKNOWN)
				{
					Hashtable color_update = new Hashtable();
					color_update.Add("type", 3);
					color_update.Add("item", file_list_item);
					if (category == _apc_hash_category.APC_CAT_GOODWARE)
					{
						color_update.Add("color", Color.LightGreen);
					}
					else
					{
						color_update.Add("color", Color.LightPink);
					}
					result_queue.Enqueue(color_update);
					Hashtable category_update = new Hashtable();
					category_update.Add("type", 2);
					category_update.Add("item", file_list_item);
					category_update.Add("column", 1);
					category_update.Add("text", category_string);
					result_queue.Enqueue(category_update);
					// move the row where a first check places this category
					Hashtable position_update = new Hashtable();
					if (category == _apc_hash_category.APC_CAT_GOODWARE)
					{
						position_update.Add("type", 5);
					}
					else
					{
						position_update.Add("type", 4);
					}
					position_update.Add("item", file_list_item);
					result_queue.Enqueue(position_update);
				}
				Hashtable status_update = new Hashtable();
				status_update.Add("type", 2);
				status_update.Add("item", file_list_item);
				status_update.Add("column", 2);
				switch (status)
				{
					case _apc_hash_status.APC_HINFO_READY:
						status_update.Add("text", "OK");
						break;
					case _apc_hash_status.APC_HINFO_PROCESSED:
						status_update.Add("text", "Processed");
						break;
					case _apc_hash_status.APC_HINFO_UPLOADABLE:
						status_update.Add("text", "Uploadable");
						break;
					case _apc_hash_status.APC_HINFO_FILTERED:
						status_update.Add("text", "Filtered");
						break;
					default:
						status_update.Add("text", "Unknown!!!");
						break;
				}
				result_queue.Enqueue(status_update);
				Hashtable retry_update = new Hashtable();
				retry_update.Add("type", 2);
				retry_update.Add("item", file_list_item);
				retry_update.Add("column", 6);
				retry_update.Add("text", retry_string);
				result_queue.Enqueue(retry_update);
				if (file_recheck_retries.ContainsKey(filename))
				{
					Hashtable retries_update = new Hashtable();
					retries_update.Add("type", 2);
					retries_update.Add("item", file_list_item);
					retries_update.Add("column", 7);
					retries_update.Add("text", file_recheck_retries[filename].ToString());
					result_queue.Enqueue(retries_update);
				}
				else
				{
					Logger.log_error("ReCheck retries key not found: " + filename);
				}
				return 0;
			}
			Logger.log_error("List item key not found: " + filename);
			return 0;
		}

		public static unsafe int reupload_status_cb(_apc_file_info* fi, _apc_hash_status status, _apc_hash_category category, _apc_hash_info* info, uint retry, void* user_data)
		{
			String filename = new String(fi->filename);
			Logger.log_trace("ReUpload status " + Convert.ToString((int)(status)) + ": " + filename);
			if (status != _apc_hash_status.APC_HINFO_UPLOADABLE)
			{
				Logger.log_debug("ReUpload status changed to " + Convert.ToString((int)(status)) + ": " + filename);
				recheck_queue.Enqueue(filename);
			}
			return 0;
		}

		public static unsafe int upload_start_cb(uint upload_id, _apc_file_info* fi, void* user_data)
		{
			global_worker_rwlock.EnterWriteLock();
			uploads_started++;
			global_worker_rwlock.ExitWriteLock();
			String filename = new String(fi->filename);
			if (get_scan_stop())
			{
				Logger.log_trace("Upload " + upload_id + " start aborted: " + filename);
				return 1; //stop the upload
			}
			byte[] hash = new byte[32];
			for (int i = 0; i < hash.Length; ++i)
			{
				hash[i] = fi->hash[i];
			}
			String hash_str = BitConverter.ToString(hash).Replace("-", "").ToLower();
			Logger.log_info("Upload " + upload_id + " started: " + filename + " - " + hash_str);
			if (file_lvitem.ContainsKey(filename))
			{
				Hashtable item = new Hashtable();
				item.Add("type", 2);
				item.Add("item", file_lvitem[filename]);
				item.Add("column", 3);
				item.Add("text", "Requested");
				result_queue.Enqueue(item);
			}
			else
			{
				Logger.log_error("List item key not found: " + filename);
			}
			return 0;
		}

		public static unsafe int upload_progress_cb(uint upload_id, _apc_file_info* fi, double ul_now, double ul_total, void* user_data)
		{
			String filename = new String(fi->filename);
			if (get_scan_stop())
			{
				Logger.log_trace("Upload " + upload_id + " progress aborted: " + filename);
				return 1; //stop the upload
			}
			String separator = " - ";
			Logger.log_trace("Upload progress: " + filename + separator + ul_now + separator + ul_total);
			int ul_progress = 0;
			if (ul_total > 0)
			{
				ul_progress = (int)(ul_now * 100 / ul_total);
			}
			if (file_lvitem.ContainsKey(filename))
			{
				Hashtable item = new Hashtable();
				item.Add("type", 2);
				item.Add("item", file_lvitem[filename]);
				item.Add("column", 3);
				item.Add("text", ul_progress + "%");
				result_queue.Enqueue(item);
			}
			else
			{
				Logger.log_error("List item key not found: " + filename);
			}
			return 0;
		}

		static void set_status_text(String text)
		{
			global_worker_rwlock.EnterWriteLock();
			status_text = text;
			global_worker_rwlock.ExitWriteLock();
		}

		static void set_finish_text(String text)
		{
			global_worker_rwlock.EnterWriteLock();
			finish_text = text;
			global_worker_rwlock.ExitWriteLock();
		}

		static void set_scan_stop(bool val)
		{
			global_worker_rwlock.EnterWriteLock();
			scan_stop = val;
			global_worker_rwlock.ExitWriteLock();
		}

		static bool get_scan_stop()
		{
			global_worker_rwlock.EnterReadLock();
			bool temp = scan_stop;
			global_worker_rwlock.ExitReadLock();
			return temp;
		}
	}
}
