# Terminplaner am Arbeitsplatz: keine Dateien, nur die Verknüpfungen aus shortcuts.xml
