/*
 * Runs a scan as a pipeline of background threads over static shared state. The crawl thread walks
 * the chosen folder breadth-first into file_queue, the check thread passes each file to the native
 * library with its callbacks, upload_finish_cb counts the outcome and puts the file on
 * recheck_queue, and the recheck thread uploads failed files again or rechecks them by hash.
 * Per-file data lives in Hashtables keyed by path, counters are changed under
 * global_worker_rwlock, and row changes travel as Hashtables through result_queue. The check and
 * recheck workers end on a stop, or when the thread feeding them has ended and their queue is
 * empty.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Threading;
using System.Windows.Forms;
namespace apcdemo
{
	public partial class Form1
	{
		// how often a file whose upload failed is uploaded again
		private const int max_upload_retries = 3;

		public Form1()
		{
			InitializeComponent();
			// The workers are static and use these queues and tables, so all of them must exist
			// before any thread starts; the crawl, check and recheck threads are only created
			// here.
			global_worker_rwlock = new ReaderWriterLockSlim();
			file_queue = new ConcurrentQueue<String>();
			dir_queue = new ConcurrentQueue<String>();
			result_queue = new ConcurrentQueue<Hashtable>();
			recheck_queue = new ConcurrentQueue<String>();
			file_hash = new Hashtable();
			file_size = new Hashtable();
			file_lvitem = new Hashtable();
			file_upload_retries = new Hashtable();
			file_recheck_retries = new Hashtable();
			file_recheck_time = new Hashtable();
			fs_crawl_thread = new Thread(new ThreadStart(fs_index_worker));
			cloud_check_thread = new Thread(new ThreadStart(cloud_check_worker));
			cloud_recheck_thread = new Thread(new ThreadStart(cloud_recheck_worker));
			proxy_detect_thread = new Thread(new ThreadStart(proxy_detect_worker));
			proxy_detect_thread.Name = "Proxy Detect";
			proxy_detect_thread.Start();
			timer_detect_proxy.Start();
		}

		private void proxy_detect_worker()
		{
			String proxy = "";
			IWebProxy system_proxy = WebRequest.GetSystemWebProxy();
			// Every auth URL is looked up, and the last one that isn't bypassed decides the proxy;
			// if all are bypassed, apc_initialize gets an empty string.
			foreach (Object auth_url in combo_box_auth_url.Items)
			{
				Uri auth_uri = new Uri((String)auth_url);
				if (system_proxy.IsBypassed(auth_uri))
				{
					Logger.log_info("No proxy for " + auth_uri);
				}
				else
				{
					proxy = system_proxy.GetProxy(auth_uri).ToString();
					Logger.log_info("Proxy for " + auth_uri + ": " + proxy);
				}
			}
			if (_apc_status.APC_SUCCESS != Module1.apc_initialize(proxy))
			{
				Logger.log_error("Failed to initialize the APC library");
			}
		}

		private static void fs_index_worker()
		{
			String dir;
			Logger.log_info("Indexing started: " + scan_dir);
			dir_queue.Enqueue(scan_dir);
			// Only this thread adds folders, so an empty dir_queue means the whole tree has been
			// visited.
			while (!get_scan_stop() && dir_queue.TryDequeue(out dir))
			{
				set_status_text(dir);
				try
				{
					foreach (String file in Directory.GetFiles(dir))
					{
						file_queue.Enqueue(file);
						global_worker_rwlock.EnterWriteLock();
						files_total++;
						global_worker_rwlock.ExitWriteLock();
					}
					foreach (String sub_dir in Directory.GetDirectories(dir))
					{
						dir_queue.Enqueue(sub_dir);
					}
				}
				catch (Exception ex)
				{
					// A folder that can't be listed is logged and skipped, and the walk goes on
					// with the rest.
					Logger.log_warning("Error reading folder " + dir + ": " + ex.Message);
				}
			}
			Logger.log_info("Indexing ended");
		}

		private static unsafe void cloud_check_worker()
		{
			String filename;
			while (!get_scan_stop())
			{
				if (!file_queue.TryDequeue(out filename))
				{
					// IsAlive is checked before IsEmpty so that files the crawler queued just
					// before ending are still picked up.
					if (!fs_crawl_thread.IsAlive && file_queue.IsEmpty)
					{
						break;
					}
					Thread.Sleep(10);
					continue;
				}
				_apc_status result = Module1.apc_check_file(filename, check_status_cb, upload_start_cb, upload_progress_cb, upload_finish_cb, null);
				if (_apc_status.APC_SUCCESS != result)
				{
					Logger.log_warning("Check failed: " + filename + " - " + new String(Module1.apc_strerror(result)));
				}
			}
			Logger.log_info("Cloud check ended");
		}

		private static unsafe void cloud_recheck_worker()
		{
			String filename;
			while (!get_scan_stop())
			{
				if (!recheck_queue.TryDequeue(out filename))
				{
					if (!cloud_check_thread.IsAlive && recheck_queue.IsEmpty)
					{
						break;
					}
					Thread.Sleep(100);
					continue;
				}
				// A file not yet due goes back to the end of the queue, so later files aren't held
				// up behind it.
				if (DateTime.Now < (DateTime)file_recheck_time[filename])
				{
					recheck_queue.Enqueue(filename);
					Thread.Sleep(10);
					continue;
				}
				file_recheck_retries[filename] = (int)file_recheck_retries[filename] + 1;
				_apc_status result = _apc_status.APC_SUCCESS;
				int upload_retries = (int)file_upload_retries[filename];
				// With max_upload_retries at 3, counts 1 to 3 upload again and 4 gives up; result
				// stays APC_SUCCESS, so no ReCheck warning follows.
				if (upload_retries > max_upload_retries)
				{
					Logger.log_warning("ReUpload given up: " + filename);
				}
				else if (upload_retries > 0)
				{
					Logger.log_debug("ReUpload: " + filename);
					result = Module1.apc_check_file(filename, reupload_status_cb, upload_start_cb, upload_progress_cb, upload_finish_cb, null);
					// If upload_finish_cb added a failure during the call, the count no longer
					// matches and is kept, so the next round uploads again.
					if ((int)file_upload_retries[filename] == upload_retries)
					{
						// uploaded, or no longer asked for: recheck it by its hash
						file_upload_retries[filename] = 0;
					}
				}
				else
				{
					// Unboxing must name the stored type, so the size is unboxed as long before
					// its conversion to ulong.
					result = Module1.apc_check_hash(filename, (byte[])file_hash[filename], (ulong)(long)file_size[filename], recheck_status_cb, null);
				}
				if (_apc_status.APC_SUCCESS != result)
				{
					Logger.log_warning("ReCheck failed: " + filename + " - " + new String(Module1.apc_strerror(result)));
				}
			}
			Logger.log_info("Cloud recheck ended");
		}

		public static unsafe int upload_finish_cb(uint upload_id, _apc_file_info* fi, _apc_status result, void* user_data)
		{
			String filename = new String(fi->filename);
			String upload_text = "Finished";
			global_worker_rwlock.EnterWriteLock();
			// A cancelled upload counts only as aborted; APC_ERR_FILE_READ, for example, gives
			// finished+1, failed+1 and the text "Failed".
			if (result == _apc_status.APC_ERR_CANCELLED)
			{
				uploads_aborted++;
				upload_text = "Aborted";
			}
			else
			{
				uploads_finished++;
				if (result != _apc_status.APC_SUCCESS)
				{
					uploads_failed++;
					upload_text = "Failed";
				}
			}
			global_worker_rwlock.ExitWriteLock();
			Logger.log_info("Upload " + upload_id + " " + upload_text.ToLower() + ": " + filename + " - " + new String(Module1.apc_strerror(result)));
			// Cancelled files are not rechecked; a failure raises the count the recheck worker
			// compares with max_upload_retries.
			if (result != _apc_status.APC_ERR_CANCELLED)
			{
				if (result != _apc_status.APC_SUCCESS)
				{
					file_upload_retries[filename] = (int)file_upload_retries[filename] + 1;
				}
				recheck_queue.Enqueue(filename);
			}
			// The row change is queued as a type 2 update of column 3 rather than made on the
			// ListView from this callback.
			if (file_lvitem.ContainsKey(filename))
			{
				Hashtable item = new Hashtable();
				item.Add("type", 2);
				item.Add("item", file_lvitem[filename]);
				item.Add("column", 3);
				item.Add("text", upload_text);
				result_queue.Enqueue(item);
			}
			else
			{
				Logger.log_error("List item key not found: " + filename);
			}
			return 0;
		}

		private void list_view_menu_show_file_location_Click(object sender, EventArgs e)
		{
			// The row's text is the file's full path, so this opens the folder that holds it.
			open_on_desktop(Path.GetDirectoryName(list_view.SelectedItems[0].Text));
		}

		// Hands a folder or page to the desktop; Mono's Process.Start can't hand one to xdg-open, so there it starts xdg-open itself.
		internal static void open_on_desktop(String target)
		{
			if (Environment.OSVersion.Platform == PlatformID.Unix)
			{
				// The quotes keep a path with spaces as one argument to xdg-open.
				System.Diagnostics.Process.Start("xdg-open", "\"" + target + "\"");
			}
			else
			{
				System.Diagnostics.Process.Start(target);
			}
		}
	}

	// Orders the rows of the list by the text of one column.
	class ListViewItemComparer : IComparer
	{
		private int column;

		public ListViewItemComparer(int column)
		{
			this.column = column;
		}

		public int Compare(Object x, Object y)
		{
			// Compares as culture-aware text, so in a size column "10" sorts before "9".
			return String.Compare(((ListViewItem)x).SubItems[column].Text, ((ListViewItem)y).SubItems[column].Text);
		}
	}
}
