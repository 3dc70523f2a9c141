-- Stand-in for the data that the rest of the hospital system writes (patients, bills, tests,
-- rooms, settings), loaded after db/schema.sql. Bills are dated today and yesterday.
INSERT INTO PT_PATIENT VALUES ('PT000101', 'ANITA RAO', 'S1001'), ('PT000102', 'JOHN MATHEW', 'S1002'), ('PT000103', 'FATIMA K', NULL);
INSERT INTO BM_BILL VALUES
  ('1001', '000101', CURRENT_DATE, 'PT000101', NULL, 'OP', 'R', 'GEN', 'NS1', 'H1', '9800000101', 'anita@example.com'),
  ('1002', '000102', CURRENT_DATE, 'PT000102', 'IP0042', 'IP', 'U', 'INS', 'NS2', 'H1', '9800000102', NULL),
  ('1003', '000103', CURRENT_DATE - 1, 'PT000103', NULL, 'OP', 'R', 'GEN', 'NS1', 'H1', NULL, 'fatima@example.com');
INSERT INTO PG_LABGROUP VALUES ('BIO', 'BIOCHEMISTRY'), ('HEM', 'HAEMATOLOGY');
INSERT INTO PD_TEST VALUES ('GLU', 'GLUCOSE FASTING', 'N', 'BIO'), ('CBC', 'COMPLETE BLOOD COUNT', 'T', 'HEM'), ('LFT', 'LIVER FUNCTION TEST', 'T', 'BIO');
INSERT INTO TSC_TESTSTATUS (BMC_SLNO, BMC_CNT, PD_CODE, SMC_SLNO, TSC_RESSTAT) VALUES
  ('1001', '1', 'GLU', 'SM5001', 'V'), ('1001', '2', 'CBC', 'SM5001', 'V'), ('1001', '3', 'LFT', 'SM5002', 'N'),
  ('1002', '1', 'CBC', 'SM5003', 'E'), ('1002', '2', 'GLU', 'SM5003', 'V'),
  ('1003', '1', 'LFT', 'SM5004', 'V');
INSERT INTO TRN_ROOM VALUES ('1', 'COLLECTION ROOM 1', 'HO1'), ('2', 'COLLECTION ROOM 2', 'HO1');
INSERT INTO MSC_MOBAPPSETTINGS VALUES ('PatientApp', 'http://127.0.0.1:8080/', 'http://127.0.0.1:8081/SendLabResult.ashx');
