-- Laborbuch entfernen
use master
GO
if db_id('Laborbuch') is not null drop database Laborbuch
GO
delete from Module.dbo.Modul where ID = 'A51D3196-FBCB-49F0-A29B-C6CB798379FB'
GO
delete from Module.dbo.Version where ModulID = 'A51D3196-FBCB-49F0-A29B-C6CB798379FB'
GO
