-- Systemdatenbank DistributeClients: die Arbeitsplätze, an die der Client verteilt wird
if db_id('DistributeClients') is null create database DistributeClients
GO
use DistributeClients
GO
if object_id('dbo.Clients') is null create table dbo.Clients (Computer nvarchar(128) not null primary key, Version nvarchar(50) null, LastSeen datetime null)
GO
