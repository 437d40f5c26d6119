/*
 * Read-only description of a module: its identity, name, description, icon, release version and
 * date, installed flag, and its installed version, script version and install date. The script
 * version and install date are nullable.
 */
using System;
using System.Drawing;

namespace RaldaRix.Admin.Instance
{
  public interface IModulInfo
  {
    Guid ID { get; }
    String Name { get; }
    String Description { get; }
    Int32? ScriptVersion { get; }
    Version InstalledVersion { get; }
    DateTime? InstallDate { get; }
    Icon Icon { get; }
    Version ReleaseVersion { get; }
    DateTime ReleaseDate { get; }
    Boolean IsInstalled { get; }
  } // interface IModulInfo
} // namespace RaldaRix.Admin.Instance
