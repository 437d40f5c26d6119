# Terminplaner vom Arbeitsplatz entfernen: nichts zu tun
