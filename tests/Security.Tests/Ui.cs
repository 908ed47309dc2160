using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace Security.Tests
{
	/// <summary>
	/// One UI thread for the whole run (WinForms under Mono keeps one X connection); tests hand it
	/// work with Do and read forms and controls through it.
	/// </summary>
	public static class Ui
	{
		private static Control s_marshal;

		private static Control Marshal
		{
			get
			{
				if (s_marshal == null)
				{
					ManualResetEvent ready = new ManualResetEvent(false);
					Thread thread = new Thread(delegate ()
					{
						s_marshal = new Control();
						IntPtr handle = s_marshal.Handle;
						ready.Set();
						Application.Run();
					});
					thread.SetApartmentState(ApartmentState.STA);
					thread.IsBackground = true;
					thread.Start();
					ready.WaitOne();
				}
				return s_marshal;
			}
		}

		public static T Do<T>(Func<T> work)
		{
			T result = default(T);
			Exception error = null;
			Marshal.Invoke(new MethodInvoker(delegate
			{
				try { result = work(); }
				catch (Exception ex) { error = ex; }
			}));
			if (error != null)
				throw new TargetInvocationException(error);
			return result;
		}

		public static void Do(Action work)
		{
			Do<object>(delegate { work(); return null; });
		}

		/// <summary>
		/// Starts work on the UI thread without waiting for it: for calls that open a modal dialog.
		/// </summary>
		public static void Post(Action work)
		{
			Marshal.BeginInvoke(work);
		}

		/// <summary>
		/// The open forms of every thread; forms of other threads may come and go meanwhile.
		/// </summary>
		public static Form[] OpenForms()
		{
			while (true)
			{
				try
				{
					return Do(() => Application.OpenForms.Cast<Form>().ToArray());
				}
				catch (TargetInvocationException ex) when (ex.InnerException is InvalidOperationException)
				{
				}
			}
		}

		/// <summary>
		/// The open form of that title (any thread), once it shows.
		/// </summary>
		public static Form WaitForm(string stTitle, int iMilliseconds = 20000)
		{
			Form found = null;
			Assert.True(Host.WaitFor(delegate
			{
				found = OpenForms().FirstOrDefault(f => f.Text.Contains(stTitle) && f.Visible);
				return found != null;
			}, iMilliseconds), "no window \"" + stTitle + "\"");
			return found;
		}

		/// <summary>
		/// Clicks the button of that text on a form, on the form's own thread.
		/// </summary>
		public static void Click(Form form, string stButton)
		{
			Button button = null;
			// Mono's control list of a form that is still being laid out can fail to copy; try again.
			Assert.True(Host.WaitFor(delegate
			{
				try
				{
					button = (Button)form.Invoke(new Func<Button>(() => All(form).OfType<Button>().FirstOrDefault(b => b.Text.Replace("&", "").StartsWith(stButton))));
				}
				catch (ArgumentNullException)
				{
				}
				return button != null;
			}), "no button " + stButton);
			form.Invoke(new MethodInvoker(button.PerformClick));
		}

		public static System.Collections.Generic.IEnumerable<Control> All(Control parent)
		{
			foreach (Control c in parent.Controls)
			{
				yield return c;
				foreach (Control d in All(c))
					yield return d;
			}
		}

		public static T Field<T>(object obj, string stName)
		{
			for (Type type = obj.GetType(); ; type = type.BaseType)
			{
				FieldInfo field = type.GetField(stName, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
				if (field != null)
					return (T)field.GetValue(obj);
			}
		}

		public static object Call(object obj, string stMethod, params object[] args)
		{
			MethodInfo method = obj.GetType().GetMethods(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)
				.First(m => m.Name == stMethod && m.GetParameters().Length == args.Length);
			return method.Invoke(obj, args);
		}
	}

	/// <summary>
	/// The main window as Main would create it (behind the licence check), over a fresh stand-in
	/// folder and fresh data beside the program.
	/// </summary>
	public sealed class MainWindow : IDisposable
	{
		public readonly StandInDir Dir;
		public WinFortress.WinFortress Form;

		public MainWindow(Action<StandInDir> prepare = null)
		{
			Dir = new StandInDir();
			foreach (string stData in new[] { "Data", "Logs" })
				if (Directory.Exists(Host.Out(stData)))
					Directory.Delete(Host.Out(stData), true);
			foreach (string stFile in Directory.GetFiles(Host.Out(""), "*.dat"))
				File.Delete(stFile);
			Host.Run(Host.Out("shellfolders.exe"), Dir);
			if (prepare != null)
				prepare(Dir);
			Form = Ui.Do(delegate
			{
				WinFortress.WinFortress form = new WinFortress.WinFortress();
				form.Show();
				return form;
			});
		}

		public T Frame<T>(string stField)
		{
			return Ui.Field<T>(Form, stField);
		}

		public void Dispose()
		{
			Ui.Do(delegate
			{
				foreach (Form f in Ui.OpenForms())
					if (f != Form && f.Owner == Form)
						f.Close();
				Form.Close();
				Form.Dispose();
			});
			Dir.Dispose();
		}
	}
}

namespace Security.Tests
{
	public static class MainWindowExtensions
	{
		/// <summary>
		/// Shows the tab of that text, as a click on it does.
		/// </summary>
		public static void ShowTab(this MainWindow main, string stTab)
		{
			Ui.Do(delegate
			{
				TabControl tabs = Ui.All(main.Form).OfType<TabControl>().First();
				tabs.SelectedTab = tabs.TabPages.Cast<TabPage>().First(p => p.Text == stTab);
			});
		}

		/// <summary>
		/// Selects the row that matches in the list, refreshing with the refresh button until it
		/// shows, and until a refresh running meanwhile keeps it selected; returns it.
		/// </summary>
		public static ListViewItem SelectRow(this MainWindow main, ListView lv, Func<ListViewItem, bool> match, Button refresh)
		{
			ListViewItem row = null;
			Assert.True(Host.WaitFor(delegate
			{
				if (row != null)
				{
					Thread.Sleep(300);
					if (Ui.Do(() => lv.SelectedItems.Count == 1 && match(lv.SelectedItems[0])))
						return true;
				}
				row = Ui.Do(delegate
				{
					ListViewItem item = lv.Items.Cast<ListViewItem>().FirstOrDefault(match);
					if (item == null)
						refresh.PerformClick();
					else
					{
						lv.SelectedItems.Clear();
						item.Selected = true;
						item.Focused = true;
					}
					return item;
				});
				return false;
			}), "row listed in: " + Ui.Do(() => string.Join(" | ", lv.Items.Cast<ListViewItem>().Select(i => string.Join(",", i.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text))))));
			return row;
		}
	}
}
