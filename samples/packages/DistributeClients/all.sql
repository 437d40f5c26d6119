-- Systemdatenbank DistributeClients: die Arbeitsplätze, an die der Client verteilt wird; sie trägt sich als (verborgenes) Systemmodul ein
if db_id('DistributeClients') is null create database DistributeClients
GO
use DistributeClients
GO
if object_id('dbo.Clients') is null create table dbo.Clients (Computer nvarchar(128) not null primary key, Version nvarchar(50) null, LastSeen datetime null)
GO
exec Module.dbo.RegisterModul @guidID = '3DE74ADF-3B11-4A77-A0E0-1C2132DD7E35', @guidParentID = '3DE74ADF-3B11-4A77-A0E0-1C2132DD7E35', @sName = 'Client-Verteilung', @sBeschreibung = 'Systemdatenbank: die Arbeitsplätze, an die der Client verteilt wird', @sDatabaseName = 'DistributeClients', @lHidden = 1
GO
