-- Praxisstatistik: Datenbank und Tabelle, bei jeder Aktualisierung geprüft
if db_id('Praxisstatistik') is null create database Praxisstatistik on primary (name = Praxisstatistik, filename = '$(dbfile)') log on (name = Praxisstatistik_log, filename = '$(dblogfile)')
GO
use Praxisstatistik
GO
if object_id('dbo.Eintrag') is null create table dbo.Eintrag (ID int not null primary key, Datum datetime not null, Inhalt nvarchar(1000) not null)
GO
