-- Praxisstatistik entfernen
use master
GO
if db_id('Praxisstatistik') is not null drop database Praxisstatistik
GO
delete from Module.dbo.Modul where ID = 'A2CB0158-BE57-451A-B0C9-E1331E8957F6'
GO
delete from Module.dbo.Version where ModulID = 'A2CB0158-BE57-451A-B0C9-E1331E8957F6'
GO
