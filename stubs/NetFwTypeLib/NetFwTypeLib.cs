// Replacement for the COM interop assembly of the Windows Firewall API (Interop.NetFwTypeLib of FirewallAPI.dll /
// hnetcfg.dll), with the interfaces and enum values that Admin's NetworkingTask uses, so that it compiles. Nothing here
// implements them: the code gets the firewall objects from COM (Type.GetTypeFromProgID / GetTypeFromCLSID and
// Activator.CreateInstance), which Mono cannot activate ("Unmanaged activation is not supported"), so the firewall
// step ends in that exception here.
namespace NetFwTypeLib
{
	public enum NET_FW_ACTION_
	{
		NET_FW_ACTION_ALLOW = 1
	} // enum NET_FW_ACTION_

	public enum NET_FW_IP_VERSION_
	{
		NET_FW_IP_VERSION_ANY = 2
	} // enum NET_FW_IP_VERSION_

	public enum NET_FW_PROFILE_TYPE2_
	{
		NET_FW_PROFILE2_ALL = 0x7fffffff
	} // enum NET_FW_PROFILE_TYPE2_

	public enum NET_FW_RULE_DIRECTION_
	{
		NET_FW_RULE_DIR_IN = 1
	} // enum NET_FW_RULE_DIRECTION_

	public enum NET_FW_SCOPE_
	{
		NET_FW_SCOPE_ALL = 0
	} // enum NET_FW_SCOPE_

	public interface INetFwRule
	{
		string Name { get; set; }
		string Description { get; set; }
		string ApplicationName { get; set; }
		NET_FW_ACTION_ Action { get; set; }
		NET_FW_RULE_DIRECTION_ Direction { get; set; }
		bool Enabled { get; set; }
		int Profiles { get; set; }
	} // interface INetFwRule

	public interface INetFwRules
	{
		void Add(INetFwRule rule);
		void Remove(string name);
	} // interface INetFwRules

	public interface INetFwPolicy2
	{
		INetFwRules Rules { get; }
	} // interface INetFwPolicy2

	public interface INetFwAuthorizedApplication
	{
		string Name { get; set; }
		string ProcessImageFileName { get; set; }
		NET_FW_IP_VERSION_ IpVersion { get; set; }
		NET_FW_SCOPE_ Scope { get; set; }
		bool Enabled { get; set; }
	} // interface INetFwAuthorizedApplication

	public interface INetFwAuthorizedApplications
	{
		void Add(INetFwAuthorizedApplication app);
		void Remove(string imageFileName);
	} // interface INetFwAuthorizedApplications

	public interface INetFwProfile
	{
		INetFwAuthorizedApplications AuthorizedApplications { get; }
	} // interface INetFwProfile

	public interface INetFwPolicy
	{
		INetFwProfile CurrentProfile { get; }
	} // interface INetFwPolicy

	public interface INetFwMgr
	{
		INetFwPolicy LocalPolicy { get; }
	} // interface INetFwMgr
}
