-- Terminplaner entfernen: Datenbank, Befehle, Cron-Job, Registrierung und Aktualisierungen in der Modulverwaltung
use master
GO
if db_id('Terminplaner') is not null drop database Terminplaner
GO
delete from Module.dbo.ModulBefehl where ModulID = 'E491CA78-9C3F-4CA0-9416-AE71CB4137B1'
GO
delete from Module.dbo.Modul where ID = 'E491CA78-9C3F-4CA0-9416-AE71CB4137B1'
GO
delete from Module.dbo.Version where ModulID = 'E491CA78-9C3F-4CA0-9416-AE71CB4137B1'
GO
delete from Module.dbo.CronDef where ID = 'D67E7748-9FA2-4CDF-8D21-0A15E66DC5A5'
GO
