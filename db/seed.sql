-- Rows a job needs to start with. Applied by db/setup.sh after schema.sql; adds only what is missing.
SET search_path = oik, public;

-- The map (014) keeps its centre and zoom in one row that it reads and updates; start it at the
-- map's own defaults (MapInfo).
INSERT INTO oik_map_v2 (center_latitude, center_longitude, zoom)
SELECT 60.55231, 56.82331, 12
WHERE NOT EXISTS (SELECT 1 FROM oik_map_v2);

-- The desktop client's shared environment (userid -1), which it loads at a user's first start until
-- the user's own is saved: a top bar with the buttons that open the main menu, the quick tag list and the
-- topology trace, the shell's popup items (the loader reads each button's contract and attributes).
INSERT INTO oik_user (userid, autoinfo, xmlcontent)
SELECT -1, 'default', '<environment><bars><bar Dock="Top" WidthInCells="1"><items><item Col="0" Row="0" ColSpan="3" ContractType="AppBaseNs.Interfaces.IOpenPopupItemButton, Belbeno.Oik.AppBase" TargetPopupItemId="MainMenu" DisplayName="Главное меню" /><item Col="3" Row="0" ColSpan="3" ContractType="AppBaseNs.Interfaces.IOpenPopupItemButton, Belbeno.Oik.AppBase" TargetPopupItemId="QuickTmTagList" DisplayName="Быстрый список" /><item Col="6" Row="0" ColSpan="3" ContractType="AppBaseNs.Interfaces.IOpenPopupItemButton, Belbeno.Oik.AppBase" TargetPopupItemId="ModelTopologyTrace" DisplayName="Маршрут до источника" /></items></bar></bars></environment>'
WHERE NOT EXISTS (SELECT 1 FROM oik_user WHERE userid = -1);
