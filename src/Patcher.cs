using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;

// 게임 서버와 클라이언트를 다룬다 (설정은 App.config)
internal static class Patcher
{
	// 설정값
	private static string Setting(string key)
	{
		return ConfigurationManager.AppSettings[key];
	}

	// 게임 서버에 접속되는지
	public static bool CanConnect()
	{
		try
		{
			new TcpClient(Setting("Server"), int.Parse(Setting("Port"))).Close();
			return true;
		}
		catch (SocketException)
		{
			return false;
		}
	}

	// 클라이언트 실행 파일의 전체 경로
	public static string ClientPath()
	{
		string path = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Setting("Client")));
		if (!File.Exists(path))
		{
			throw new FileNotFoundException("클라이언트 파일이 없습니다. (" + path + ")");
		}
		return path;
	}

	// 클라이언트 폴더에 ddraw.dll 이 없으면 실행기 폴더의 것을 복사
	public static void PrepareDdraw()
	{
		string target = Path.Combine(Path.GetDirectoryName(ClientPath()), "ddraw.dll");
		if (!File.Exists(target))
		{
			File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ddraw.dll"), target);
		}
	}

	// 실행 중인 클라이언트 수
	public static int ClientCount()
	{
		return Process.GetProcessesByName(Path.GetFileNameWithoutExtension(Setting("Client"))).Length;
	}

	// 클라이언트를 제 폴더에서 "주소 포트" 인자로 실행
	public static void StartClient()
	{
		string path = ClientPath();
		ProcessStartInfo info = new ProcessStartInfo(path, Setting("Server") + " " + Setting("Port"));
		info.WorkingDirectory = Path.GetDirectoryName(path);
		info.UseShellExecute = false;
		Process.Start(info);
	}
}
