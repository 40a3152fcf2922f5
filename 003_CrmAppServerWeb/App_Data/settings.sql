-- Settings of the program on this machine (BFSYS_APPS, application 610): the CRM platform and its gift-card
-- service, WeChat Pay, the car park, SMS, image, electronic stamp and OCR settings, pointed at the stand-ins
-- that start.sh starts (the OCR address is only handed to the page).
-- start.sh loads this file at every start.
DELETE FROM BFSYS_APPS WHERE SYSID = 610 AND APPNAME IN ('CRM服务', 'MZK服务', 'WXZF', '停车服务', 'NOTECONFIG', 'IMAGEPATH', '电子印章', '百度ocr');
INSERT INTO BFSYS_APPS (APPNAME, APPURL, APPKEY, APPSECRET, ADDITIONAL, SYSID) VALUES
  ('CRM服务', 'http://127.0.0.1:8261/crm', 'CRM', 'crmsecret', '{}', 610),
  ('MZK服务', 'http://127.0.0.1:8261/crm', 'CRM', 'crmsecret', '{}', 610),
  ('WXZF', '', 'standin0paykey000000000000000000', '', '{"appId":"wx00standin000001","MCHID":"1900000109","WechatPayUrl":"http://127.0.0.1:8080","rzStoreId":"1","BankType":"0"}', 610),
  ('停车服务', '', '', '', '[{"ParkingUrl":"http://127.0.0.1:8221/ketuo/","ParkType":"KETUO","ParkingKey":"app1","ParkingPsw":"ketuosecret","ParkCode":"1","rzStoreId":"1"}]', 610),
  ('NOTECONFIG', 'http://127.0.0.1:8285/', 'crm', 'crm', '{"sendmsg_type":"MWPTSEND","NoteType":"0"}', 610),
  ('IMAGEPATH', '', '', '', '{"IP_PUB":"http://127.0.0.1:8080/","IP_NET":"http://127.0.0.1:8080/","DIR":"upload/","FIRST_DIR":"upload/"}', 610),
  ('电子印章', 'http://127.0.0.1:8295', 'dzyz', 'dzyzsecret', '{"appId":"dzyzapp"}', 610),
  ('百度ocr', 'http://127.0.0.1:8080/ocr', 'ocrkey', 'ocrsecret', '{"appId":"ocr000001"}', 610);
