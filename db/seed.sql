-- Rows a job needs to start with. Applied by db/setup.sh after schema.sql; adds only what is missing.
SET search_path = oik, public;

-- The map (014) keeps its centre and zoom in one row that it reads and updates; start it at the
-- map's own defaults (MapInfo).
INSERT INTO oik_map_v2 (center_latitude, center_longitude, zoom)
SELECT 60.55231, 56.82331, 12
WHERE NOT EXISTS (SELECT 1 FROM oik_map_v2);
