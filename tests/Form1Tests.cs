/*
 * xUnit tests that run a real Form1 on the test thread and reach its private fields and handlers
 * by reflection. xUnit makes a new instance for each test, so each gets a fresh temporary folder,
 * a new window and its own log offset, while Form1's static queues, tables and counters carry over
 * between tests. Work that needs the form's events is driven by pump, which processes window
 * messages until a condition holds or 30 seconds pass, and log() returns only lines written since
 * the test began.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace apcdemo.Tests
{
	// Drives the window as the program runs it: the real Form1, Module1 and the APC stand-in.
	public class Form1Tests : IDisposable
	{
		/// <summary>
		/// Static as well as instance members, so the same flags find file_queue and the form's
		/// controls.
		/// </summary>
		private const BindingFlags any_member = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
		private const String eicar = "X5O!P%@AP[4\\PZX54(P^)7CC)7}$EICAR-STANDARD-ANTIVIRUS-TEST-FILE!$H+H*";
		private readonly String log_file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "apcdemo.log");
		/// <summary>
		/// A Guid keeps each test's folder apart.
		/// </summary>
		private readonly String scan_dir = Path.Combine(Path.GetTempPath(), "apcdemo-" + Guid.NewGuid());
		/// <summary>
		/// log() starts reading here, so lines from earlier tests are never matched.
		/// </summary>
		private readonly long log_start;
		private readonly Form1 form;
		private String dialog_seen;

		public Form1Tests()
		{
			Directory.CreateDirectory(scan_dir);
			log_start = File.Exists(log_file) ? new FileInfo(log_file).Length : 0;
			form = new Form1();
			form.Show();
			// The form counts as ready once its button is enabled.
			pump(() => button.Enabled);
		}

		public void Dispose()
		{
			form.Close();
			Directory.Delete(scan_dir, true);
		}

		[Fact]
		public void Start_shows_ready_logs_the_proxy_and_closes_cleanly()
		{
			Assert.Equal("Ready to scan!", field<Label>("label_status").Text);
			// "roxy for" matches both "No proxy for" and "Proxy for", whichever branch
			// proxy_detect_worker took.
			Assert.Contains("roxy for https://auth.dev.apc.example/", log());
			form.Close();
			Assert.True(form.IsDisposed);
			Assert.DoesNotContain("Failed to uninitialize", log());
		}

		[Fact]
		public void Cloud_scan_lists_every_file_with_its_hash_and_size_and_uploads_the_new_ones()
		{
			// The Guid makes the content, and so the hash, different on every run.
			String[] files = { write("a/b/one.txt", "one " + Guid.NewGuid()), write("two.txt", "two " + Guid.NewGuid()), write("c/eicar.com", eicar) };
			// Left out of files: the empty file is expected to get no row.
			write("empty.txt", "");
			scan("https://auth.dev.apc.example");
			Assert.Equal("Scan done!", field<Label>("label_status").Text);
			Assert.Equal(files.OrderBy(f => f), rows().Select(r => r.Text).OrderBy(f => f));
			foreach (ListViewItem row in rows())
			{
				byte[] data = File.ReadAllBytes(row.Text);
				// Column 4 holds the SHA-256 as lowercase hex without dashes, so BitConverter's
				// "AB-CD" becomes "abcd".
				Assert.Equal(BitConverter.ToString(SHA256.Create().ComputeHash(data)).Replace("-", "").ToLower(), row.SubItems[4].Text);
				Assert.Equal(data.Length.ToString(), row.SubItems[5].Text);
				Assert.Equal("Finished", row.SubItems[3].Text);
			}
			Assert.Equal("3", field<Label>("label_uploads_requested").Text);
			Assert.Equal("3", field<Label>("label_uploads_finished").Text);
			Assert.Equal("0", field<Label>("label_uploads_running").Text);
			ProgressBar progress_bar = field<ProgressBar>("progress_bar");
			Assert.Equal(progress_bar.Maximum, progress_bar.Value);
		}

		[Fact]
		public void Cloud_scan_with_an_empty_auth_url_shows_the_server_error()
		{
			write("one.txt", "one");
			scan("");
			// The title of the dialog that start_scan's timer accepted.
			Assert.Equal("Server Error", dialog_seen);
			Assert.StartsWith("Error authenticating: ", field<Label>("label_status").Text);
			Assert.Empty(rows());
			Assert.True(button.Enabled);
		}

		[Fact]
		public void Stop_scan_aborts_the_upload_and_says_so()
		{
			// 20,000,000 random bytes, so the upload is still in progress when Stop is pressed.
			byte[] data = new byte[20000000];
			new Random().NextBytes(data);
			File.WriteAllBytes(Path.Combine(scan_dir, "big.bin"), data);
			start_scan("https://auth.dev.apc.example");
			// Column 3 ends in "%" while an upload is running.
			pump(() => rows().Any(r => r.SubItems[3].Text.EndsWith("%")));
			DateTime stop_time = DateTime.Now;
			button.PerformClick();
			pump(() => button.Text == "Cloud Scan");
			Assert.True(DateTime.Now - stop_time < TimeSpan.FromSeconds(2));
			Assert.Equal("Scan stopped!", field<Label>("label_status").Text);
			Assert.Equal("Aborted", rows().Single().SubItems[3].Text);
			Assert.Equal("0", field<Label>("label_uploads_running").Text);
		}

		[Fact]
		public void Recheck_gives_uploaded_files_their_verdict_and_a_second_scan_knows_them()
		{
			write("good.txt", "good " + Guid.NewGuid());
			write("eicar.com", eicar + " " + Guid.NewGuid());
			write("other.txt", "other " + Guid.NewGuid());
			scan("https://auth.dev.apc.example");
			ListViewItem[] list = rows();
			Assert.Equal(new[] { "SUSPICIOUS", "GOODWARE", "GOODWARE" }, list.Select(r => r.SubItems[1].Text));
			Assert.EndsWith("eicar.com", list[0].Text);
			Assert.All(list, r => Assert.Equal("OK", r.SubItems[2].Text));
			Assert.All(list, r => Assert.NotEqual("0", r.SubItems[7].Text));
			Assert.Equal(System.Drawing.Color.LightPink, list[0].BackColor);
			Assert.Equal(System.Drawing.Color.LightGreen, list[2].BackColor);
			Assert.Equal("3", field<Label>("label_files_rechecked").Text);
			Assert.Equal("0", field<Label>("label_files_unknown").Text);
			scan("https://auth.dev.apc.example");
			Assert.All(rows(), r => Assert.Equal("OK", r.SubItems[2].Text));
			Assert.Equal("0", field<Label>("label_uploads_requested").Text);
		}

		[Fact]
		public void Recheck_uploads_a_failed_upload_again_up_to_a_bound()
		{
			String failed = write("failed.txt", "failed " + Guid.NewGuid());
			String given_up = write("given_up.txt", "given up " + Guid.NewGuid());
			queue_for_recheck(failed, 1);
			queue_for_recheck(given_up, 4);
			// scan_stop is static and carries over from earlier tests, so it is set false before
			// the worker runs.
			typeof(Form1).GetField("scan_stop", any_member).SetValue(null, false);
			int started = (int)static_field("uploads_started");
			// Run directly on the test thread: this form's new cloud_check_thread was never
			// started, so IsAlive is false and the worker returns once recheck_queue is empty.
			typeof(Form1).GetMethod("cloud_recheck_worker", any_member).Invoke(null, null);
			// failed.txt, with count 1, is uploaded once more; given_up.txt, with 4, exceeds
			// max_upload_retries of 3 and is not.
			Assert.Equal(started + 1, (int)static_field("uploads_started"));
			Assert.Equal(0, ((Hashtable)static_field("file_upload_retries"))[failed]);
			Assert.Contains("ReUpload given up: " + given_up, log());
			Hashtable[] updates = ((ConcurrentQueue<Hashtable>)static_field("result_queue")).ToArray();
			Assert.Contains(updates, u => (int)u["type"] == 2 && (String)u["text"] == "OK" && ((ListViewItem)u["item"]).Text == failed);
		}

		[Fact]
		public void Result_list_sorts_copies_and_shows_the_file_location()
		{
			ListView list_view = field<ListView>("list_view");
			String one = write("a/one", "1"), two = write("b/two", "2");
			list_view.Items.Add(new ListViewItem(new[] { two, "GOODWARE", "OK", "No", "bbbb", "20", "", "0" }));
			list_view.Items.Add(new ListViewItem(new[] { one, "MALWARE", "OK", "No", "aaaa", "10", "", "0" }));
			// Column 4 compares "aaaa" before "bbbb", so the row added second comes first.
			call("list_view_ColumnClick", list_view, new ColumnClickEventArgs(4));
			Assert.Equal(new[] { one, two }, rows().Select(r => r.Text));
			CancelEventArgs opening = new CancelEventArgs();
			call("list_view_menu_Opening", list_view, opening);
			// With no row selected, the menu is expected not to open.
			Assert.True(opening.Cancel);
			list_view.Items[0].Selected = true;
			call("list_view_menu_copy_hash_info_Click", list_view, EventArgs.Empty);
			Assert.Equal("aaaa\n", Clipboard.GetText());
			call("list_view_menu_copy_file_info_Click", list_view, EventArgs.Empty);
			Assert.Equal(one + ", MALWARE, OK, No, aaaa, 10, , 0\n", Clipboard.GetText());
			String opened = Path.Combine(scan_dir, "opened");
			// A shell script named xdg-open writes its arguments to opened; put first on PATH, it
			// is what open_on_desktop's Unix branch starts.
			System.Diagnostics.Process.Start("chmod", "+x " + write("bin/xdg-open", "#!/bin/sh\necho \"$@\" > " + opened + "\n")).WaitForExit();
			String path = Environment.GetEnvironmentVariable("PATH");
			Environment.SetEnvironmentVariable("PATH", Path.Combine(scan_dir, "bin") + ":" + path);
			call("list_view_menu_show_file_location_Click", list_view, EventArgs.Empty);
			// PATH can be restored at once, since the call has already started the process.
			Environment.SetEnvironmentVariable("PATH", path);
			pump(() => File.Exists(opened));
			// The selected row is a/one, so its folder a is expected.
			Assert.Equal(Path.Combine(scan_dir, "a") + "\n", File.ReadAllText(opened));
		}

		private Button button
		{
			get { return field<Button>("button"); }
		}

		private T field<T>(String name)
		{
			return (T)typeof(Form1).GetField(name, any_member).GetValue(form);
		}

		private static Object static_field(String name)
		{
			return typeof(Form1).GetField(name, any_member).GetValue(null);
		}

		private void call(String name, params Object[] args)
		{
			typeof(Form1).GetMethod(name, any_member).Invoke(form, args);
		}

		private ListViewItem[] rows()
		{
			return field<ListView>("list_view").Items.Cast<ListViewItem>().ToArray();
		}

		private String write(String name, String text)
		{
			String path = Path.Combine(scan_dir, name);
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllText(path, text);
			return path;
		}

		private String log()
		{
			// FileShare.ReadWrite lets the read succeed while the log is open for writing.
			using (FileStream stream = new FileStream(log_file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
			{
				stream.Seek(log_start, SeekOrigin.Begin);
				return new StreamReader(stream).ReadToEnd();
			}
		}

		// A file whose upload failed upload_retries times, as the check worker leaves it for the recheck worker.
		private void queue_for_recheck(String filename, int upload_retries)
		{
			// file_size gets a long because the recheck worker unboxes it as long, and a recheck
			// time of tick 0 is already past, so the file is due at once.
			byte[] data = File.ReadAllBytes(filename);
			((Hashtable)static_field("file_hash"))[filename] = SHA256.Create().ComputeHash(data);
			((Hashtable)static_field("file_size"))[filename] = (long)data.Length;
			((Hashtable)static_field("file_lvitem"))[filename] = new ListViewItem(new[] { filename, "", "", "", "", "", "", "" });
			((Hashtable)static_field("file_upload_retries"))[filename] = upload_retries;
			((Hashtable)static_field("file_recheck_retries"))[filename] = 0;
			((Hashtable)static_field("file_recheck_time"))[filename] = new DateTime(0);
			((ConcurrentQueue<String>)static_field("recheck_queue")).Enqueue(filename);
		}

		// Presses Cloud Scan, picks scan_dir in the folder dialog and accepts every dialog that opens.
		private void start_scan(String auth_url)
		{
			// The timer fires every 200 ms inside the modal loops that PerformClick enters, so
			// dialogs opened by the click get accepted; it is disposed once the click handler
			// returns.
			field<ComboBox>("combo_box_auth_url").Text = auth_url;
			field<FolderBrowserDialog>("folder_browser_dialog").SelectedPath = scan_dir;
			System.Windows.Forms.Timer accept = new System.Windows.Forms.Timer();
			accept.Interval = 200;
			accept.Tick += delegate
			{
				// Any open form besides the main one that has an AcceptButton counts as a dialog;
				// ToArray copies the list because pressing OK closes the dialog and changes
				// OpenForms.
				foreach (Form dialog in Application.OpenForms.Cast<Form>().Where(f => f != form && f.AcceptButton != null).ToArray())
				{
					dialog_seen = dialog.Text;
					dialog.AcceptButton.PerformClick();
				}
			};
			accept.Start();
			button.PerformClick();
			accept.Dispose();
		}

		private void scan(String auth_url)
		{
			start_scan(auth_url);
			// The scan is over when the button reads "Cloud Scan" again and is enabled.
			pump(() => button.Text == "Cloud Scan" && button.Enabled);
		}

		private static void pump(Func<bool> done)
		{
			// Application.DoEvents runs the form's timers and handlers on this thread between
			// checks; past the deadline the test fails with "timed out".
			DateTime deadline = DateTime.Now.AddSeconds(30);
			while (!done())
			{
				Assert.True(DateTime.Now < deadline, "timed out");
				Application.DoEvents();
				Thread.Sleep(10);
			}
		}
	}
}
