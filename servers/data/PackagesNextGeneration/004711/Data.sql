-- Base du dossier 004711 (mesures de terre), lue par SQLiteDataService avec sqlite-net :
-- colonnes = propriétés des modèles (Models/*.cs), Guid en texte minuscule (varchar(36), comme
-- sqlite-net les écrit et les compare), DateTime en ticks (bigint, storeDateTimeAsTicks par défaut),
-- bool en 0/1, PendingOperation NULL (rien à envoyer).
-- Construite par : sqlite3 Data.sqlite < Data.sql   (servers.sh make-package le fait)
-- Ticks = (secondes Unix + 62135596800) * 10000000.

CREATE TABLE "Settings" ("Version" integer);
INSERT INTO "Settings" VALUES (1);

-- Listes IDName (SELECT * FROM <nom de la liste>)
CREATE TABLE "AccessTypes" ("ID" integer primary key not null, "Name" varchar);
INSERT INTO "AccessTypes" VALUES (1, 'Facile'), (2, 'Difficile'), (3, 'Tout-terrain');
CREATE TABLE "Cities" ("ID" integer primary key not null, "Name" varchar);
INSERT INTO "Cities" VALUES (1, 'Moudon'), (2, 'Cully');
CREATE TABLE "PrecautionTypes" ("ID" integer primary key not null, "Name" varchar);
INSERT INTO "PrecautionTypes" VALUES (1, 'Aucune'), (2, 'Consignation');
CREATE TABLE "GroundingStates" ("ID" integer primary key not null, "Name" varchar);
INSERT INTO "GroundingStates" VALUES (1, 'Bon'), (2, 'Corrodé'), (3, 'Absent');
CREATE TABLE "GroundMeasurementTypes" ("ID" integer primary key not null, "Name" varchar);
INSERT INTO "GroundMeasurementTypes" VALUES (1, 'Méthode 62 %'), (2, 'Pince de terre');
CREATE TABLE "InspectionKinds" ("ID" integer primary key not null, "Name" varchar);
INSERT INTO "InspectionKinds" VALUES (1, 'Inspection visuelle'), (2, 'Mesure de terre');
CREATE TABLE "Managers" ("ID" integer primary key not null, "Name" varchar);
INSERT INTO "Managers" VALUES (1, 'Gestionnaire Exemple SA');
CREATE TABLE "PoleFunctions" ("ID" integer primary key not null, "Name" varchar);
INSERT INTO "PoleFunctions" VALUES (1, 'Alignement'), (2, 'Angle'), (3, 'Arrêt');
CREATE TABLE "PoleTypes" ("ID" integer primary key not null, "Name" varchar);
INSERT INTO "PoleTypes" VALUES (1, 'Simple'), (2, 'Double (A)');
CREATE TABLE "Providers" ("ID" integer primary key not null, "Name" varchar);
INSERT INTO "Providers" VALUES (1, 'Scierie Exemple'), (2, 'Béton Exemple');
CREATE TABLE "SpanTypes" ("ID" integer primary key not null, "Name" varchar);
INSERT INTO "SpanTypes" VALUES (1, 'Normale'), (2, 'Traversée de route');
CREATE TABLE "SupportTypes" ("ID" integer primary key not null, "Name" varchar);
INSERT INTO "SupportTypes" VALUES (1, 'Bois'), (2, 'Béton'), (3, 'Métal');

-- Inspecteurs (les visibles : IsExternalVisible = 1)
CREATE TABLE "Inspectors" ("ID" integer primary key not null, "Name" varchar(50), "IsExternalVisible" integer);
INSERT INTO "Inspectors" VALUES (1, 'A. Muller', 1), (2, 'B. Rochat', 0), (3, 'C. Favre', 1), (4, 'Support interne', NULL);

-- Hiérarchie réseau > tension > poste > départ (ligne) > pied
CREATE TABLE "Networks" ("ID" varchar(36) primary key not null, "PendingOperation" integer, "Name" varchar(20));
INSERT INTO "Networks" VALUES
  ('10000000-0000-0000-0000-000000000001', NULL, 'Broye'),
  ('10000000-0000-0000-0000-000000000002', NULL, 'Lavaux');
CREATE TABLE "Tensions" ("ID" varchar(36) primary key not null, "PendingOperation" integer, "Name" varchar(20), "NetworkID" varchar(36));
INSERT INTO "Tensions" VALUES
  ('20000000-0000-0000-0000-000000000001', NULL, 'MT', '10000000-0000-0000-0000-000000000001'),
  ('20000000-0000-0000-0000-000000000002', NULL, 'BT', '10000000-0000-0000-0000-000000000002');
CREATE TABLE "Posts" ("ID" varchar(36) primary key not null, "PendingOperation" integer, "Name" varchar(20), "TensionID" varchar(36));
INSERT INTO "Posts" VALUES
  ('30000000-0000-0000-0000-000000000001', NULL, 'Moudon', '20000000-0000-0000-0000-000000000001'),
  ('30000000-0000-0000-0000-000000000002', NULL, 'Cully', '20000000-0000-0000-0000-000000000002');
CREATE TABLE "Starts" ("ID" varchar(36) primary key not null, "PendingOperation" integer, "Name" varchar(20), "PostID" varchar(36));
INSERT INTO "Starts" VALUES
  ('40000000-0000-0000-0000-000000000001', NULL, 'Ligne 12', '30000000-0000-0000-0000-000000000001'),
  ('40000000-0000-0000-0000-000000000002', NULL, 'Ligne 14', '30000000-0000-0000-0000-000000000001'),
  ('40000000-0000-0000-0000-000000000003', NULL, 'Depart 3', '30000000-0000-0000-0000-000000000002');

-- Pieds : P-101 LV03, P-102 et P-201 LV95, P-103 et P-104 WGS84 (X = latitude, Y = longitude),
-- P-202 sans coordonnées. Datamatrix : "000101" (zéros de tête), "102", "TV0103", "104", "201".
CREATE TABLE "Poles" (
  "ID" varchar(36) primary key not null, "PendingOperation" integer,
  "CoordinateX" float, "CoordinateY" float, "CoordinateZ" float, "CoordinatesAccuracy" float,
  "Name" varchar(20), "AccessTypeID" integer, "BraceTypeID" integer, "CableDropName" varchar(50),
  "CableDropNumber" integer, "Datamatrix" varchar(20), "ExternalID" varchar(50), "FigureTypeID" integer,
  "FixationTypeID" integer, "HardAccess" integer, "HasCap" integer, "HasCutoutFuse" integer,
  "HasFoundation" integer, "HasGrounding" integer, "HasLabel" integer, "HasWarningLabel" integer,
  "InstallationYear" integer, "InsulatorTypeID" integer, "IntroductionTissue" integer, "IsStrut" integer,
  "Length" integer, "LightningArresterTypeID" integer, "NearRoadOrConstruction" integer,
  "OverheadPowerLine" integer, "PoleClassID" integer, "PoleFunctionID" integer, "PoleTypeID" integer,
  "PreviousPoleID" varchar(36), "PreviousPoleUnderground" integer, "PrivateProperty" integer,
  "ProviderID" integer, "SharedMidLowTension" integer, "SharedPublicLight" integer, "SharedTelecom" integer,
  "SoilTypeID" integer, "SpanTypeID" integer, "IsNewPole" integer, "OptiLuxReplace" integer,
  "StartID" varchar(36), "StationName" varchar(50), "SupportTypeID" integer, "PrecautionTypeID" integer,
  "SwitchName" varchar(50), "SwitchTypeID" integer, "TSTMTBridgeName" varchar(50));
INSERT INTO "Poles" ("ID", "CoordinateX", "CoordinateY", "CoordinateZ", "CoordinatesAccuracy", "Name",
  "Datamatrix", "ExternalID", "InstallationYear", "Length", "AccessTypeID", "PoleFunctionID", "PoleTypeID",
  "ProviderID", "SpanTypeID", "SupportTypeID", "PrecautionTypeID", "PreviousPoleID", "StartID",
  "HardAccess", "HasCap", "HasCutoutFuse", "HasFoundation", "HasGrounding", "HasLabel", "HasWarningLabel",
  "IntroductionTissue", "IsStrut", "NearRoadOrConstruction", "OverheadPowerLine", "PreviousPoleUnderground",
  "PrivateProperty", "SharedMidLowTension", "SharedPublicLight", "SharedTelecom", "IsNewPole", "OptiLuxReplace")
VALUES
  ('50000000-0000-0000-0000-000000000001', 550600, 168700, 512.5, 0.5, 'P-101', '000101', 'EXT-101', 1988, 12,
   1, 1, 1, 1, 1, 1, 1, NULL, '40000000-0000-0000-0000-000000000001',
   0, 1, 1, 0, 1, 1, 1, 0, 0, 0, 1, 0, 0, 0, 0, 0, 0, 0),
  ('50000000-0000-0000-0000-000000000002', 2550850, 1168820, NULL, 1.0, 'P-102', '102', 'EXT-102', 1995, 14,
   2, 2, 2, 1, 1, 1, 1, '50000000-0000-0000-0000-000000000001', '40000000-0000-0000-0000-000000000001',
   1, 1, 0, 0, 1, 1, 0, 0, 1, 1, 1, 0, 1, 0, 0, 1, 0, 0),
  ('50000000-0000-0000-0000-000000000003', 46.6712, 6.7981, NULL, 3.0, 'P-103', 'TV0103', NULL, 2004, 10,
   1, 1, 1, 2, 1, 2, 1, NULL, '40000000-0000-0000-0000-000000000002',
   0, 0, 0, 1, 1, 1, 0, 0, 0, 0, 1, 0, 0, 1, 0, 0, 0, 0),
  ('50000000-0000-0000-0000-000000000004', 46.6725, 6.8004, NULL, 3.0, 'P-104', '104', NULL, 1979, 12,
   3, 3, 1, 1, 2, 1, 2, NULL, '40000000-0000-0000-0000-000000000002',
   1, 1, 0, 0, 1, 0, 0, 0, 0, 1, 1, 0, 1, 0, 0, 0, 0, 0),
  ('50000000-0000-0000-0000-000000000005', 2545300, 1148700, NULL, 1.0, 'P-201', '201', 'EXT-201', 2011, 9,
   1, 1, 1, 1, 1, 1, 1, NULL, '40000000-0000-0000-0000-000000000003',
   0, 1, 0, 0, 1, 1, 1, 0, 0, 0, 1, 0, 0, 0, 1, 0, 0, 0),
  ('50000000-0000-0000-0000-000000000006', NULL, NULL, NULL, NULL, 'P-202', NULL, NULL, NULL, NULL,
   1, 1, NULL, NULL, 1, 1, NULL, NULL, '40000000-0000-0000-0000-000000000003',
   0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 1, 0, 0, 0, 0, 0, 0, 0);

-- Mesures de terre : P-101 bonne (Ze <= 1), P-102 passable (Ze > 1, Zt cohérente) après une
-- mauvaise de 2019, P-103 mauvaise (Zt incohérente), P-104 impossible ; P-201 et P-202 sans mesure.
CREATE TABLE "GroundMeasurements" (
  "ID" varchar(36) primary key not null, "PendingOperation" integer, "PoleID" varchar(36),
  "CreationTime" bigint, "InspectorID" integer, "Remarks" varchar(255), "InternalRemarks" varchar(255),
  "IsMeasurementPossible" integer, "ZeMeasurementValue" float, "IsZtConsistent" integer, "TypeID" integer,
  "VisualContinuity" integer, "AnomalyDescription" varchar(100), "SoilResistivity" float,
  "GlobalPostResistance" float, "ChassisGrounding" float, "GlobalGroundingLV" float,
  "CouplingCoefficient" float, "NonImprovableGrounding" integer, "GroundingStateID" integer,
  "IsLightningArresterDisconnected" integer);
INSERT INTO "GroundMeasurements" ("ID", "PoleID", "CreationTime", "InspectorID", "Remarks",
  "IsMeasurementPossible", "ZeMeasurementValue", "IsZtConsistent", "TypeID", "VisualContinuity",
  "AnomalyDescription", "SoilResistivity", "ChassisGrounding", "GlobalGroundingLV", "CouplingCoefficient",
  "NonImprovableGrounding", "GroundingStateID", "IsLightningArresterDisconnected")
VALUES
  ('60000000-0000-0000-0000-000000000001', '50000000-0000-0000-0000-000000000001',
   (strftime('%s', '2024-04-16 09:30:00') + 62135596800) * 10000000, 1, NULL,
   1, 0.8, NULL, 1, 1, NULL, 120, 10, 6, 4, 0, 1, 0),
  ('60000000-0000-0000-0000-000000000002', '50000000-0000-0000-0000-000000000002',
   (strftime('%s', '2019-06-03 14:00:00') + 62135596800) * 10000000, 2, 'Mesure de 2019',
   1, 14.2, 0, 1, 0, 'Conducteur de terre coupé', NULL, NULL, NULL, NULL, 0, 2, 0),
  ('60000000-0000-0000-0000-000000000003', '50000000-0000-0000-0000-000000000002',
   (strftime('%s', '2024-04-16 10:10:00') + 62135596800) * 10000000, 1, NULL,
   1, 3.5, 1, 2, 1, NULL, 250, NULL, NULL, NULL, 1, 1, 0),
  ('60000000-0000-0000-0000-000000000004', '50000000-0000-0000-0000-000000000003',
   (strftime('%s', '2024-04-17 08:50:00') + 62135596800) * 10000000, 3, 'Parafoudre à remplacer',
   1, 12.0, 0, 1, 0, 'Piquet corrodé', 400, NULL, NULL, NULL, 0, 2, 1),
  ('60000000-0000-0000-0000-000000000005', '50000000-0000-0000-0000-000000000004',
   (strftime('%s', '2024-04-17 09:40:00') + 62135596800) * 10000000, 3, NULL,
   0, NULL, NULL, NULL, NULL, 'Accès impossible (clôture)', NULL, NULL, NULL, NULL, NULL, 3, NULL);
