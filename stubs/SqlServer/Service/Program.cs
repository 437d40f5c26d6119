// Stand-in for sqlservr.exe, the service program of a SQL Server instance (ImagePath of
// MSSQL$<name>, arguments -s<name>): it runs as a Windows service until it is stopped and keeps the
// instance's ERRORLOG. Connections of the SQL Server stand-in open the instance's files themselves.
using System;
using System.IO;
using System.ServiceProcess;
using SqlServerStandIn;

class SqlServerService : ServiceBase
{
	private readonly string folder;

	public SqlServerService(string name)
	{
		ServiceName = name == "MSSQLSERVER" ? name : "MSSQL$" + name;
		folder = SqlServer.InstanceFolder(Environment.MachineName + "\\" + name);
	} // ctor

	private void ErrorLog(string message)
	{
		Directory.CreateDirectory(Path.Combine(folder, "Log"));
		File.AppendAllText(Path.Combine(folder, "Log", "ERRORLOG"), String.Format("{0:yyyy-MM-dd HH:mm:ss.ff} Server      {1}{2}", DateTime.Now, message, Environment.NewLine));
	} // proc ErrorLog

	protected override void OnStart(string[] args)
	{
		if (!File.Exists(Path.Combine(folder, "master.db")))
			throw new FileNotFoundException("The master database of the instance is missing.", Path.Combine(folder, "master.db"));
		ErrorLog("SQL Server is now ready for client connections.");
	} // proc OnStart

	protected override void OnStop()
	{
		ErrorLog("SQL Server is terminating in response to a 'stop' request from Service Control Manager.");
	} // proc OnStop
} // class SqlServerService

// Main stands in a class of its own: Mono loads the base class of the entry point's class before it knows the program's
// folder, so a ServiceBase there would come from its own System.ServiceProcess instead of the stand-in beside it.
static class Program
{
	static void Main(string[] args)
	{
		string name = Array.Find(args, a => a.StartsWith("-s"));
		ServiceBase.Run(new SqlServerService(name == null ? "MSSQLSERVER" : name.Substring(2).ToUpperInvariant()));
	} // proc Main
} // class Program
