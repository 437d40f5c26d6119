-- Systemdatenbank DistributeClients: die Arbeitsplätze, an die der Client verteilt wird; sie trägt sich als Modul ein
if db_id('DistributeClients') is null create database DistributeClients
GO
use DistributeClients
GO
if object_id('dbo.Clients') is null create table dbo.Clients (Computer nvarchar(128) not null primary key, Version nvarchar(50) null, LastSeen datetime null)
GO
if not exists (select * from Module.dbo.Modul where ID = '3DE74ADF-3B11-4A77-A0E0-1C2132DD7E35') insert into Module.dbo.Modul (ID, ParentID, Name, Beschreibung, DatabaseName, Hidden) values ('3DE74ADF-3B11-4A77-A0E0-1C2132DD7E35', '00000000-0000-0000-0000-000000000000', 'Client-Verteilung', 'Die Arbeitsplätze, an die der Client verteilt wird', 'DistributeClients', 1)
GO
