-- Terminplaner, Skript 1: die Datenbank (in den Pfaden der Installation) und die Termine
if db_id('Terminplaner') is null create database Terminplaner on primary (name = Terminplaner, filename = '$(dbfile)') log on (name = Terminplaner_log, filename = '$(dblogfile)')
GO
use Terminplaner
GO
create table dbo.Termin (ID int not null primary key, Datum datetime not null, Betreff nvarchar(200) not null, Erledigt bit not null default 0)
GO
-- der Cron-Job des Moduls (aus, bis eine Zeit gesetzt wird)
insert into Module.dbo.CronDef (ID, Name, Description) values ('D67E7748-9FA2-4CDF-8D21-0A15E66DC5A5', 'Terminplaner-Erinnerung', 'Erinnert täglich an die Termine des nächsten Tages.')
GO
