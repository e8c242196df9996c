/*
 * Checks the launcher against a loopback listener on the configured port, pumping the form's
 * message loop until each condition holds or time runs out; tests that move or create files undo
 * it in finally blocks.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using Xunit;

// 실행기의 일들 (한 클래스라 차례로 돈다: 창과 포트를 함께 쓴다)
public class PatchTests
{
	private static readonly string dir = AppDomain.CurrentDomain.BaseDirectory;

	// 설정된 포트에서 듣는 서버
	private static TcpListener Server()
	{
		// Start throws if another test left the port taken.
		TcpListener server = new TcpListener(IPAddress.Loopback, int.Parse(ConfigurationManager.AppSettings["Port"]));
		server.Start();
		return server;
	}

	// 창에서 T 컨트롤 찾기
	private static T Find<T>(Form form)
	{
		// Only top-level controls are searched; First throws when none of type T exists.
		return form.Controls.OfType<T>().First();
	}

	// 창을 띄우고 done 이 될 때까지 이벤트를 돌린다
	private static PatchForm Show(Func<PatchForm, bool> done)
	{
		PatchForm form = new PatchForm();
		form.Show();
		// Polls every 20 ms for up to 20 seconds; on timeout the form is returned anyway and the
		// asserts report the failure.
		for (DateTime end = DateTime.Now.AddSeconds(20); !done(form) && DateTime.Now < end; Thread.Sleep(20))
		{
			Application.DoEvents();
		}
		return form;
	}

	[Fact]
	public void ServerUpReadiesConnect()
	{
		TcpListener server = Server();
		try
		{
			using (PatchForm form = Show(f => Find<Button>(f).Text == "접속"))
			{
				Assert.Equal(100, Find<ProgressBar>(form).Value);
				foreach (string kind in new string[] { "Tile", "Icon", "Surf", "Sprite", "Text" })
				{
					Assert.Contains(kind + " 파일들을 묶고 있습니다.", Find<TextBox>(form).Text);
				}
			}
		}
		finally
		{
			server.Stop();
		}
	}

	[Fact]
	public void NoServerSaysSoAndButtonCloses()
	{
		// No using block: the click is expected to close and dispose the form itself.
		PatchForm form = Show(f => Find<TextBox>(f).Text.Contains("접속이 안되고 있습니다"));
		Assert.Contains("접속이 안되고 있습니다", Find<TextBox>(form).Text);
		Find<Button>(form).PerformClick();
		Assert.True(form.IsDisposed);
	}

	[Fact]
	public void MissingClientShowsMessage()
	{
		TcpListener server = Server();
		string client = Path.Combine(dir, "Client.exe");
		// With the client renamed, ClientPath throws and its message carries the full path
		// checked.
		File.Move(client, client + ".bak");
		try
		{
			using (PatchForm form = Show(f => Find<TextBox>(f).Text.Contains("Client.exe")))
			{
				Assert.Contains("클라이언트 파일이 없습니다. (" + client + ")", Find<TextBox>(form).Text);
			}
		}
		finally
		{
			File.Move(client + ".bak", client);
			server.Stop();
		}
	}

	[Fact]
	public void StartClientConnectsAndIsCounted()
	{
		TcpListener server = Server();
		// Ids taken before the start let the finally block kill only the process started here.
		int[] before = Process.GetProcessesByName("Client").Select(p => p.Id).ToArray();
		try
		{
			Patcher.StartClient();
			Thread.Sleep(500);
			Assert.Equal(before.Length + 1, Patcher.ClientCount());
			Assert.True(server.Pending());
		}
		finally
		{
			foreach (Process p in Process.GetProcessesByName("Client").Where(p => !before.Contains(p.Id)))
			{
				p.Kill();
			}
			server.Stop();
		}
	}

	// 다른 폴더의 클라이언트: 설정 파일을 바꾼 AppDomain 에서 돈다
	[Fact]
	public void PrepareDdrawCopiesIntoClientFolder()
	{
		string folder = Directory.CreateDirectory(Path.Combine(dir, "game")).FullName;
		string config = folder + ".config";
		File.WriteAllText(Path.Combine(folder, "Client.exe"), "");
		// An absolute Client path makes Path.Combine ignore the base directory, so the client
		// folder differs from the one holding ddraw.dll.
		File.WriteAllText(config, "<configuration><appSettings><add key=\"Client\" value=\"" + folder + "/Client.exe\" /></appSettings></configuration>");
		AppDomainSetup setup = new AppDomainSetup();
		setup.ApplicationBase = dir;
		setup.ConfigurationFile = config;
		// A separate domain reads this config file instead of the test domain's own settings.
		AppDomain domain = AppDomain.CreateDomain("game", null, setup);
		try
		{
			domain.DoCallBack(Patcher.PrepareDdraw);
			Assert.True(File.Exists(Path.Combine(folder, "ddraw.dll")));
		}
		finally
		{
			AppDomain.Unload(domain);
			Directory.Delete(folder, true);
			File.Delete(config);
		}
	}
}
