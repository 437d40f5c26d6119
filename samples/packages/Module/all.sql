-- Systemdatenbank Module: die installierten Produkte (Module.dbo.ModulList, RegisterModul, ModulInstalled), ihre
-- Aktualisierungen (UpdateStart, UpdateEnd), Zusatzdateien (ModulExtraPath, ModulExtraClear), Lizenzen und periodischen Aufgaben;
-- sie trägt sich und den vor ihr installierten Core als (verborgene) Systemmodule ein
if db_id('Module') is null create database Module
GO
use Module
GO
if object_id('dbo.Modul') is null create table dbo.Modul (ID uniqueidentifier not null primary key, ParentID uniqueidentifier not null, Name nvarchar(256) not null, Beschreibung nvarchar(1000) null, DatabaseName nvarchar(128) null, Hidden bit not null default 0, Icon varbinary(max) null, Version nvarchar(50) null, ScriptVersion int null, Datum datetime null, Active bit not null default 1)
GO
if object_id('dbo.Version') is null create table dbo.Version (Id int not null primary key, ModulID uniqueidentifier not null, Nummer nvarchar(50) not null, ScriptVersion int null, UpdateStart datetime null, UpdateEnde datetime null, UpdateReported bit not null default 0)
GO
if object_id('dbo.ModulExtra') is null create table dbo.ModulExtra (ModulID uniqueidentifier not null, Section nvarchar(20) not null, Name nvarchar(256) not null, FullPath nvarchar(1024) not null)
GO
if object_id('dbo.Lizenz') is null create table dbo.Lizenz (ModulID uniqueidentifier not null primary key, LizenzNehmer nvarchar(256) null, Lizenz varbinary(max) null, Typ int null)
GO
if object_id('dbo.CronDef') is null create table dbo.CronDef (ID uniqueidentifier not null primary key, Name nvarchar(256) not null, Description nvarchar(1000) null, Barrier datetime null, Active bit not null default 0)
GO
if object_id('dbo.ModulBefehl') is null create table dbo.ModulBefehl (ModulID uniqueidentifier not null, Name nvarchar(20) not null, Titel nvarchar(100) not null, Beschreibung nvarchar(1000) null, Task nvarchar(1000) not null, NeedCollect bit not null default 0, Expert bit not null default 0, primary key (ModulID, Name))
GO
exec Module.dbo.RegisterModul @guidID = 'C5795E08-364A-4291-A8F7-BC04A0EEB6A7', @guidParentID = 'C5795E08-364A-4291-A8F7-BC04A0EEB6A7', @sName = 'Core', @sBeschreibung = 'Systemdatenbank: Einstellungen und Backups der Installation', @sDatabaseName = 'Core', @lHidden = 1
GO
exec Module.dbo.RegisterModul @guidID = '5E9D3E1C-ABDA-4A3A-A878-395C4BF8BFA4', @guidParentID = '5E9D3E1C-ABDA-4A3A-A878-395C4BF8BFA4', @sName = 'Modulverwaltung', @sBeschreibung = 'Systemdatenbank: die installierten Produkte, ihre Versionen und periodischen Aufgaben', @sDatabaseName = 'Module', @lHidden = 1
GO
