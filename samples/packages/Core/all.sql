-- Systemdatenbank Core: die Einstellungen (Core.dbo.GetConfigStr, Core.dbo.ConfigSet) und die Backups der Installation
if db_id('Core') is null create database Core
GO
use Core
GO
if object_id('dbo.Config') is null create table dbo.Config (ID nvarchar(128) not null primary key, Value nvarchar(4000) null)
GO
if object_id('dbo.Backups') is null create table dbo.Backups (Name nvarchar(260) not null, Type char(1) not null, Description nvarchar(1000) null, Start datetime not null, Finish datetime null, Error nvarchar(4000) null)
GO
