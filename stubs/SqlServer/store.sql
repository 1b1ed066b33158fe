-- The store's own settings that TorraTia loads when it starts: its store id, the VAT rate and the online shop's API
-- (here the stand-in stubs/OnlineServiceApi on this machine).
SET ROLE pos;
SET search_path = dbo;
INSERT INTO System_Default (Default_Name, Default_Value) VALUES ('Main_Store_ID', '1'), ('Vat_Percentage', '15');
INSERT INTO SystemSetting (SettingKey, SettingValueString) VALUES ('OnlineServiceAPI', 'http://localhost:5080/api/');
