-- Terminplaner, Skript 1: die Datenbank (in den Pfaden der Installation) und die Termine
if db_id('Terminplaner') is null create database Terminplaner on primary (name = Terminplaner, filename = '$(dbfile)') log on (name = Terminplaner_log, filename = '$(dblogfile)')
GO
use Terminplaner
GO
create table dbo.Termin (ID int not null primary key, Datum datetime not null, Betreff nvarchar(200) not null, Erledigt bit not null default 0)
GO
