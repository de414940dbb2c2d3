-- Test data for tests/ExportTests.cs: templates t1..t4 (ids ...0001..0004), consumers 1..4.
-- Version binaries are the document platform stand-in's format (UTF-8 XML of an EDocument).
INSERT INTO dbo.eDocumentTemplateVersion VALUES
('aaaaaaaa-0000-0000-0000-000000000001', localtimestamp - interval '3 days', convert_to(
 '<EDocument><DublinCoreMeta><LosSubject><LosSubjectItems><LosSubjectItem><Caption>Bygg og eiendom</Caption></LosSubjectItem>'
 '<LosSubjectItem><Caption>Plan</Caption></LosSubjectItem></LosSubjectItems></LosSubject></DublinCoreMeta></EDocument>', 'UTF8')),
('aaaaaaaa-0000-0000-0000-000000000002', localtimestamp - interval '3 days', convert_to(
 '<EDocument><DublinCoreMeta><LosSubject /></DublinCoreMeta></EDocument>', 'UTF8')),
('aaaaaaaa-0000-0000-0000-000000000003', localtimestamp - interval '3 days', convert_to('ikke et dokument', 'UTF8')),
('aaaaaaaa-0000-0000-0000-000000000004', localtimestamp - interval '3 days', convert_to(
 '<EDocument><DublinCoreMeta><LosSubject><LosSubjectItems><LosSubjectItem><Caption>Skjult</Caption></LosSubjectItem>'
 '</LosSubjectItems></LosSubject></DublinCoreMeta></EDocument>', 'UTF8'));

-- t1: title by short name; t2: title by FormID only; t3: no title resource, unreadable binary;
-- t4: unpublished.
INSERT INTO dbo.eDocumentTemplate VALUES
('11111111-0000-0000-0000-000000000001', 'Byggesak (database)', 'bygg', 'F-100', 'no;en', 1, 'aaaaaaaa-0000-0000-0000-000000000001'),
('11111111-0000-0000-0000-000000000002', 'Barnehage (database)', 'barnehage', 'F-200', 'no', 1, 'aaaaaaaa-0000-0000-0000-000000000002'),
('11111111-0000-0000-0000-000000000003', 'Renovasjon', 'renovasjon', 'F-300', 'en', 1, 'aaaaaaaa-0000-0000-0000-000000000003'),
('11111111-0000-0000-0000-000000000004', 'Upublisert', 'upublisert', 'F-400', NULL, 0, 'aaaaaaaa-0000-0000-0000-000000000004');

-- 1: Kommunenr beside a numeric username; 2: numeric username only; 3: no number;
-- 4: OperationModel 1.
INSERT INTO dbo.Consumer VALUES
(1, 'Alpha kommune', '5001', 'no;en', '301', 0),
(2, 'Beta kommune', '1201', 'no', NULL, 0),
(3, 'Gamma kommune', 'gamma', 'no;en', NULL, 0),
(4, 'Delta kommune', '4020', 'no;en', '402', 1);

-- Columns: template, consumer, AvailableCultures, FromDate, ToDate.
INSERT INTO dbo.Subscription VALUES
('11111111-0000-0000-0000-000000000001', 1, NULL, NULL, NULL),
('11111111-0000-0000-0000-000000000002', 1, 'en', localtimestamp - interval '1 day', localtimestamp + interval '1 day'),
('11111111-0000-0000-0000-000000000003', 1, NULL, localtimestamp + interval '1 day', NULL),
('11111111-0000-0000-0000-000000000001', 2, NULL, NULL, localtimestamp - interval '1 day'),
('11111111-0000-0000-0000-000000000003', 2, 'en', NULL, NULL),
('11111111-0000-0000-0000-000000000001', 3, NULL, NULL, NULL),
('11111111-0000-0000-0000-000000000001', 4, NULL, NULL, NULL),
('11111111-0000-0000-0000-000000000004', 1, NULL, NULL, NULL);
