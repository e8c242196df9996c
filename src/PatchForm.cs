/*
 * Shows a launcher window whose single button cancels, closes or starts the game, depending on the
 * shared volatile step field. Once the window is shown, a background thread checks the connection,
 * prepares the client and reports timed progress. It then sets step to 2 so the button launches
 * the client. The worker changes the display only through Say, Progress and SetButton, which hand
 * each call to the UI thread.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

internal class PatchForm : Form
{
	private TextBox text;

	private ProgressBar bar;

	private Button button;

	// 0=연결검사 1=갱신중 2=준비됨 3=중지됨
	private volatile int step;

	// 취소를 눌러 접속 시도를 건너뛰었는지
	private volatile bool skipConnect;

	public PatchForm()
	{
		// --- 창 ---------------------------------------------------------
		Text = "리니지 자동 갱신";
		FormBorderStyle = FormBorderStyle.FixedDialog;
		MaximizeBox = false;
		MinimizeBox = false;
		StartPosition = FormStartPosition.CenterScreen;
		AutoScaleMode = AutoScaleMode.None;
		ClientSize = new Size(362, 173);
		Font = new Font("굴림", 9f);
		ShowIcon = false;
		try
		{
			Icon = Icon.ExtractAssociatedIcon(Application.ExecutablePath);
		}
		catch
		{
		}

		// --- 글상자: 진행 상태 메시지 -------------------------------------
		text = new TextBox();
		text.Multiline = true;
		text.ReadOnly = true;
		text.TabStop = false;
		text.BackColor = SystemColors.Control;
		text.ScrollBars = ScrollBars.Vertical;
		text.SetBounds(12, 11, 338, 107);
		Controls.Add(text);

		// --- 진행막대 -----------------------------------------------------
		bar = new ProgressBar();
		bar.SetBounds(12, 123, 338, 9);
		Controls.Add(bar);

		// --- 단추: 접속/취소 ---------------------------------------------
		button = new Button();
		button.Text = "취소";
		button.SetBounds(135, 140, 86, 23);
		button.Click += OnButton;
		Controls.Add(button);

		// Pressing Enter clicks the button, so it follows the same step rules as a mouse click.
		AcceptButton = button;

		Shown += delegate
		{
			Say("서버에 접속하고 있습니다.");
			new Thread(Run) { IsBackground = true }.Start();
		};
	}

	// 취소/접속
	private void OnButton(object sender, EventArgs e)
	{
		// Step 1 (updating) and step 3 (stopped) both fall to default and close the window.
		switch (step)
		{
			case 0:
				skipConnect = true;
				break;
			case 2:
				StartGame();
				break;
			default:
				Close();
				break;
		}
	}

	// 글상자에 상태 한 줄 추가 (백그라운드 스레드에서 호출 가능)
	private void Say(string line)
	{
		// BeginInvoke queues the call without waiting, so the worker thread never blocks on the UI
		// thread.
		if (InvokeRequired) { BeginInvoke((MethodInvoker)(() => Say(line))); return; }
		text.AppendText("\r\n" + line);
	}

	// 진행막대 (0 ~ 100)
	private void Progress(int value)
	{
		if (InvokeRequired) { BeginInvoke((MethodInvoker)(() => Progress(value))); return; }
		// The value is clamped to the bar's range, so 150 shows as Maximum instead of throwing.
		bar.Value = Math.Max(bar.Minimum, Math.Min(bar.Maximum, value));
	}

	// 단추 글자 ("취소" <-> "접속")
	private void SetButton(string label)
	{
		if (InvokeRequired) { BeginInvoke((MethodInvoker)(() => SetButton(label))); return; }
		button.Text = label;
		button.Focus();
	}

	// --- 백그라운드 스레드: 접속 검사 -> 갱신 -> 완료 ----------------
	private void Run()
	{
		bool connected = false;
		// If the user cancels, this thread keeps running and its result is ignored.
		Thread check = new Thread(delegate () { connected = Patcher.CanConnect(); });
		check.IsBackground = true;
		check.Start();

		// 접속 검사가 끝나거나 취소될 때까지 막대만 채운다.
		int n = 0;
		while (check.IsAlive && !skipConnect)
		{
			Thread.Sleep(100);
			// n counts 1 to 99 and then 0, one step every 100 ms, so the bar wraps about every 10
			// seconds.
			Progress(n = (n + 1) % 100);
		}
		// After a cancel, the failure check is skipped and updating continues without a connection
		// result.
		if (!skipConnect && !connected)
		{
			step = 3;
			Progress(0);
			Say("접속이 안되고 있습니다. 잠시 후에 다시 시도하십시오.");
			return;
		}

		step = 1;
		SetButton("취소");
		Progress(0);
		Say("갱신된 파일이 있는지 검사하고 있습니다.");
		try
		{
			Patcher.PrepareDdraw();
			Patcher.ClientPath();
		}
		catch (Exception ex)
		{
			step = 3;
			Progress(0);
			Say(ex.Message);
			return;
		}

		string[] kind = { "Tile", "Icon", "Surf", "Sprite", "Text" };
		for (int i = 0; i < kind.Length; i++)
		{
			Thread.Sleep(250);
			Say(kind[i] + " 파일들을 묶고 있습니다.");
			// With five kinds, the bar moves 20, 40, 60, 80, 100.
			Progress((i + 1) * 100 / kind.Length);
		}

		Thread.Sleep(250);
		Say("리니지를 하려면 '접속'을 누르십시오.");
		// Only from this point does a click launch the game instead of closing.
		step = 2;
		SetButton("접속");
	}

	// --- 게임 실행: 두 개 모두 실행 중이면 안내만 한다 ---------------
	private void StartGame()
	{
		// At two or more running clients, a message is shown and nothing is started.
		if (Patcher.ClientCount() >= 2)
		{
			MessageBox.Show("더이상 클라이언트를 실행 하실수 없습니다. (최대 2개)", "리니지 자동 갱신", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
			return;
		}
		try
		{
			Patcher.StartClient();
		}
		catch (Exception ex)
		{
			Say(ex.Message);
		}
	}
}
