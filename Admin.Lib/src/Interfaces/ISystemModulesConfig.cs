/*
 * Read-only paths for system module databases, logs and backups, as three string properties.
 */
using System;

namespace RaldaRix.Admin.Interfaces
{
  public interface ISystemModulesConfig
  {
    String DatabasePath { get; }
    String LogPath { get; }
    String BackupPath { get; }
  } // interface ISystemModulesConfig
} // namespace RaldaRix.Admin.Interfaces
