-- Laborbuch: Datenbank und Tabelle, bei jeder Aktualisierung geprüft
if db_id('Laborbuch') is null create database Laborbuch on primary (name = Laborbuch, filename = '$(dbfile)') log on (name = Laborbuch_log, filename = '$(dblogfile)')
GO
use Laborbuch
GO
if object_id('dbo.Eintrag') is null create table dbo.Eintrag (ID int not null primary key, Datum datetime not null, Inhalt nvarchar(1000) not null)
GO
