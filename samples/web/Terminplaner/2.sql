-- Terminplaner, Skript 2: Erinnerungen zu den Terminen
use Terminplaner
GO
create table dbo.Erinnerung (ID int not null primary key, TerminID int not null, Zeitpunkt datetime not null)
GO
