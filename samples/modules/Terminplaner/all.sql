-- Terminplaner, nach jeder Aktualisierung: die Befehle des Moduls in der Modulverwaltung
delete from Module.dbo.ModulBefehl where ModulID = 'E491CA78-9C3F-4CA0-9416-AE71CB4137B1'
GO
insert into Module.dbo.ModulBefehl (ModulID, Name, Titel, Beschreibung, Task, NeedCollect, Expert) values ('E491CA78-9C3F-4CA0-9416-AE71CB4137B1', 'bereinigen', 'Erledigte Termine löschen', 'Löscht die erledigten Termine, die älter als 30 Tage sind.', 'Terminplaner.Tasks.TermineBereinigenTask, Terminplaner.Tasks.dll', 0, 0)
GO
