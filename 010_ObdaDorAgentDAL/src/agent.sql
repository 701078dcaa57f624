-- The base schema of agent.bs, applied when the database is new: the tables that the agent and
-- the configuration app read, and the schedules and modules that the code refers to by id.
-- Repository.CreateDBVersionOneOfOne upgrades it from here.
CREATE TABLE IF NOT EXISTS SYSTEM_SETTING (
    key   VARCHAR PRIMARY KEY NOT NULL UNIQUE,
    value VARCHAR
);

CREATE TABLE IF NOT EXISTS SCHEDULE (
    id        INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL UNIQUE,
    name      VARCHAR,
    type      INTEGER NOT NULL,
    is_repeat INTEGER NOT NULL,
    once_at   VARCHAR,
    interval  INTEGER,
    from_date VARCHAR
);

CREATE TABLE IF NOT EXISTS MODULE (
    id                    INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL UNIQUE,
    name                  VARCHAR NOT NULL,
    is_active             INTEGER NOT NULL,
    additional_properties VARCHAR
);

CREATE TABLE IF NOT EXISTS SERVER_MODULE (
    id            INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL UNIQUE,
    server_type   INTEGER NOT NULL,
    server_id     INTEGER NOT NULL,
    schedule_id   INTEGER NOT NULL,
    module_id     INTEGER NOT NULL,
    is_active     INTEGER NOT NULL,
    options       VARCHAR,
    platform_type INT
);

CREATE TABLE IF NOT EXISTS HOST_SERVER (
    id                       INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL UNIQUE,
    display_name             VARCHAR NOT NULL,
    ip                       VARCHAR,
    win_credential_type      INTEGER,
    win_credential_user_name VARCHAR,
    win_credential_password  VARCHAR,
    mapped_driver            VARCHAR
);

CREATE TABLE IF NOT EXISTS DB_SERVER (
    id                     INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL UNIQUE,
    host_id                INTEGER,
    display_name           VARCHAR,
    connection_string      VARCHAR,
    connection_string_type INTEGER
);

CREATE TABLE IF NOT EXISTS CONNECTIONS (
    id           INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL UNIQUE,
    display_name VARCHAR NOT NULL,
    ip           VARCHAR,
    url          VARCHAR,
    folder       VARCHAR,
    dbconnection VARCHAR,
    host_id      INT,
    options      VARCHAR
);

CREATE TABLE IF NOT EXISTS AIM_SERVER (
    id            INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL UNIQUE,
    host_id       INTEGER NULL,
    data          VARCHAR NOT NULL,
    platform_type INTEGER NOT NULL
);

INSERT OR IGNORE INTO SCHEDULE (id, name, type, is_repeat, once_at, interval, from_date) VALUES (1, 'Every 30 Seconds', 1, 1, NULL, 30, '2015-03-03');
INSERT OR IGNORE INTO SCHEDULE (id, name, type, is_repeat, once_at, interval, from_date) VALUES (2, 'Every Minute', 1, 1, NULL, 60, '2015-03-03');
INSERT OR IGNORE INTO SCHEDULE (id, name, type, is_repeat, once_at, interval, from_date) VALUES (3, 'Every 5 Minutes', 1, 1, NULL, 300, '2015-03-03');
INSERT OR IGNORE INTO SCHEDULE (id, name, type, is_repeat, once_at, interval, from_date) VALUES (4, 'Every Hour', 1, 1, NULL, 3600, '2015-03-03');

INSERT OR IGNORE INTO MODULE (id, name, is_active, additional_properties) VALUES (1, 'ObdaDor.Agent.Module.OSInfo', 1, NULL);
INSERT OR IGNORE INTO MODULE (id, name, is_active, additional_properties) VALUES (2, 'ObdaDor.Agent.Module.MSSQLInfo', 1, NULL);
INSERT OR IGNORE INTO MODULE (id, name, is_active, additional_properties) VALUES (3, 'ObdaDor.Agent.Module.MSSQLActivity', 1, NULL);
INSERT OR IGNORE INTO MODULE (id, name, is_active, additional_properties) VALUES (4, 'ObdaDor.Agent.Module.MSSQLDatabases', 1, NULL);
INSERT OR IGNORE INTO MODULE (id, name, is_active, additional_properties) VALUES (5, 'ObdaDor.Agent.Module.MSSQLJobs', 1, NULL);
INSERT OR IGNORE INTO MODULE (id, name, is_active, additional_properties) VALUES (6, 'ObdaDor.Agent.Module.MSSQLErrorLog', 1, NULL);
INSERT OR IGNORE INTO MODULE (id, name, is_active, additional_properties) VALUES (7, 'ObdaDor.Agent.Module.OSEventLog', 1, NULL);
INSERT OR IGNORE INTO MODULE (id, name, is_active, additional_properties) VALUES (8, 'ObdaDor.Agent.Module.OSServices', 1, NULL);
INSERT OR IGNORE INTO MODULE (id, name, is_active, additional_properties) VALUES (9, 'ObdaDor.Agent.Module.WebServer', 1, NULL);
