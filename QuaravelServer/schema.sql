-- MariaDB / MySQL schema of the server's own tables (the sv_ tables of the records and SqlQueries).
-- Dates are 14-character text 'yyyyMMddHHmmss'; flags are integers 0/1.
-- Plugins create their own tables at run time.

CREATE TABLE IF NOT EXISTS sv_server (
  id INT NOT NULL AUTO_INCREMENT,
  max_users INT NOT NULL DEFAULT 0,
  name VARCHAR(255) NOT NULL DEFAULT '',
  description TEXT,
  password VARCHAR(255) NOT NULL DEFAULT '',
  date_created VARCHAR(14) NOT NULL DEFAULT '',
  port INT NOT NULL DEFAULT 0,
  active INT NOT NULL DEFAULT 0,
  no_anonymous INT NOT NULL DEFAULT 0,
  homepage_url VARCHAR(255) NOT NULL DEFAULT '',
  register INT NOT NULL DEFAULT 0,
  list_on_svnetwork INT NOT NULL DEFAULT 0,
  anon_role INT NOT NULL DEFAULT 0,
  reg_role INT NOT NULL DEFAULT 0,
  default_quality INT NOT NULL DEFAULT 0,
  default_codec VARCHAR(16) NOT NULL DEFAULT '',
  maintenance_mode INT NOT NULL DEFAULT 0,
  maintenance_message TEXT,
  maintenance_alt_server VARCHAR(255) NOT NULL DEFAULT '',
  redirect VARCHAR(255) NOT NULL DEFAULT '',
  redirect_active INT NOT NULL DEFAULT 0,
  banner_url VARCHAR(255) NOT NULL DEFAULT '',
  banner_link_url VARCHAR(255) NOT NULL DEFAULT '',
  banner_active INT NOT NULL DEFAULT 0,
  default_channel_id INT NOT NULL DEFAULT 0,
  PRIMARY KEY (id)
);

CREATE TABLE IF NOT EXISTS sv_user (
  id INT NOT NULL AUTO_INCREMENT,
  name VARCHAR(255) NOT NULL DEFAULT '',
  password VARCHAR(255) NOT NULL DEFAULT '',
  date_created VARCHAR(14) NOT NULL DEFAULT '',
  date_last_online VARCHAR(14) NOT NULL DEFAULT '',
  is_admin INT NOT NULL DEFAULT 0,
  is_anonymous INT NOT NULL DEFAULT 0,
  nickname VARCHAR(255) NOT NULL DEFAULT '',
  ip_address VARCHAR(64) NOT NULL DEFAULT '',
  server_id INT NOT NULL DEFAULT 0,
  active INT NOT NULL DEFAULT 1,
  expires INT NOT NULL DEFAULT 0,
  date_expires VARCHAR(14) NOT NULL DEFAULT '',
  extauth INT NOT NULL DEFAULT 0,
  extsource VARCHAR(255) NOT NULL DEFAULT '',
  email VARCHAR(255) NOT NULL DEFAULT '',
  info TEXT,
  PRIMARY KEY (id)
);

CREATE TABLE IF NOT EXISTS sv_user_server (
  user_id INT NOT NULL,
  server_id INT NOT NULL,
  PRIMARY KEY (user_id, server_id)
);

CREATE TABLE IF NOT EXISTS sv_role (
  id INT NOT NULL AUTO_INCREMENT,
  name VARCHAR(255) NOT NULL DEFAULT '',
  server_id INT NOT NULL DEFAULT 0,
  PRIMARY KEY (id)
);

CREATE TABLE IF NOT EXISTS sv_user_role (
  user_id INT NOT NULL,
  role_id INT NOT NULL,
  channel_id INT NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS sv_permissionlist (
  id INT NOT NULL AUTO_INCREMENT,
  name VARCHAR(64) NOT NULL DEFAULT '',
  description VARCHAR(255) NOT NULL DEFAULT '',
  type INT NOT NULL DEFAULT 0,
  datatype INT NOT NULL DEFAULT 0,
  plugin VARCHAR(255) NOT NULL DEFAULT '',
  min_value INT NOT NULL DEFAULT 0,
  max_value INT NOT NULL DEFAULT 1,
  PRIMARY KEY (id)
);

CREATE TABLE IF NOT EXISTS sv_rolepermission (
  role_id INT NOT NULL,
  permission_id INT NOT NULL,
  may_execute INT NOT NULL DEFAULT 0,
  may_assign INT NOT NULL DEFAULT 0,
  PRIMARY KEY (role_id, permission_id)
);

CREATE TABLE IF NOT EXISTS sv_channel (
  id INT NOT NULL AUTO_INCREMENT,
  parent_id INT NOT NULL DEFAULT 0,
  server_id INT NOT NULL DEFAULT 0,
  max_users INT NOT NULL DEFAULT 0,
  name VARCHAR(255) NOT NULL DEFAULT '',
  topic VARCHAR(255) NOT NULL DEFAULT '',
  description TEXT,
  password VARCHAR(255) NOT NULL DEFAULT '',
  date_created VARCHAR(14) NOT NULL DEFAULT '',
  codec VARCHAR(16) NOT NULL DEFAULT '',
  quality INT NOT NULL DEFAULT 0,
  admin_only INT NOT NULL DEFAULT 0,
  no_anonymous INT NOT NULL DEFAULT 0,
  no_temp_subchannels INT NOT NULL DEFAULT 0,
  no_reg_subchannels INT NOT NULL DEFAULT 0,
  no_admin_subchannels INT NOT NULL DEFAULT 0,
  moderated INT NOT NULL DEFAULT 0,
  hidden INT NOT NULL DEFAULT 0,
  created_by INT NOT NULL DEFAULT 0,
  type INT NOT NULL DEFAULT 0,
  time_to_live INT NOT NULL DEFAULT 0,
  position INT NOT NULL DEFAULT 0,
  role_id INT NOT NULL DEFAULT 0,
  PRIMARY KEY (id)
);

CREATE TABLE IF NOT EXISTS sv_channel_ban (
  channel_id INT NOT NULL,
  user_id INT NOT NULL,
  date VARCHAR(14) NOT NULL DEFAULT '',
  banned_by INT NOT NULL DEFAULT 0,
  reason VARCHAR(255) NOT NULL DEFAULT '',
  endtime VARCHAR(14) NOT NULL DEFAULT '',
  PRIMARY KEY (channel_id, user_id)
);

CREATE TABLE IF NOT EXISTS sv_ban (
  server_id INT NOT NULL,
  ip VARCHAR(64) NOT NULL,
  date VARCHAR(14) NOT NULL DEFAULT '',
  banned_by INT NOT NULL DEFAULT 0,
  reason VARCHAR(255) NOT NULL DEFAULT '',
  endtime VARCHAR(14) NOT NULL DEFAULT '',
  PRIMARY KEY (server_id, ip)
);

CREATE TABLE IF NOT EXISTS sv_codec (
  id VARCHAR(16) NOT NULL,
  quality INT NOT NULL,
  qualityname VARCHAR(255) NOT NULL DEFAULT '',
  server_id INT NOT NULL,
  PRIMARY KEY (id, quality, server_id)
);

CREATE TABLE IF NOT EXISTS sv_plugin (
  id VARCHAR(64) NOT NULL,
  server_id INT NOT NULL,
  filequota INT NOT NULL DEFAULT 0,
  usedquota INT NOT NULL DEFAULT 0,
  PRIMARY KEY (id, server_id)
);

CREATE TABLE IF NOT EXISTS sv_file (
  id INT NOT NULL AUTO_INCREMENT,
  plugin VARCHAR(64) NOT NULL DEFAULT '',
  path VARCHAR(255) NOT NULL DEFAULT '',
  user_id INT NOT NULL DEFAULT 0,
  created VARCHAR(14) NOT NULL DEFAULT '',
  accessed VARCHAR(14) NOT NULL DEFAULT '',
  filelen INT NOT NULL DEFAULT 0,
  server_id INT NOT NULL DEFAULT 0,
  PRIMARY KEY (id)
);

CREATE TABLE IF NOT EXISTS sv_vchannel (
  id INT NOT NULL AUTO_INCREMENT,
  name VARCHAR(255) NOT NULL DEFAULT '',
  owner_id INT NOT NULL DEFAULT 0,
  server_id INT NOT NULL DEFAULT 0,
  shortcuts TEXT,
  PRIMARY KEY (id)
);

CREATE TABLE IF NOT EXISTS sv_vchannel_member (
  vchannel_id INT NOT NULL,
  member_type INT NOT NULL,
  member_id INT NOT NULL,
  PRIMARY KEY (vchannel_id, member_type, member_id)
);

CREATE TABLE IF NOT EXISTS sv_voicegroup (
  id INT NOT NULL AUTO_INCREMENT,
  channel_id INT NOT NULL DEFAULT 0,
  name VARCHAR(255) NOT NULL DEFAULT '',
  password VARCHAR(255) NOT NULL DEFAULT '',
  role_id INT NOT NULL DEFAULT 0,
  created_by INT NOT NULL DEFAULT 0,
  date_created VARCHAR(14) NOT NULL DEFAULT '',
  moderated INT NOT NULL DEFAULT 0,
  hidden INT NOT NULL DEFAULT 0,
  no_anonymous INT NOT NULL DEFAULT 0,
  admin_only INT NOT NULL DEFAULT 0,
  PRIMARY KEY (id)
);

CREATE TABLE IF NOT EXISTS sv_voicegroupkey (
  user_id INT NOT NULL,
  voicegroup_id INT NOT NULL,
  shortcuts TEXT,
  PRIMARY KEY (user_id, voicegroup_id)
);
