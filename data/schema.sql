-- Tables of the product's database (mivolin.db), created by DatabaseHelper when the file is new.
-- Column types follow the typed getters the code reads them with.
create table if not exists privitiaServices (id integer primary key autoincrement, source_friendly_name text, service_type text, freq_actual double, freq_nominal double, country integer, channel smallint, auxiliary_data text, last_used datetime);
create table if not exists privitiaChannels (id integer primary key autoincrement, service_id integer, preferred_name text, preferred_number integer, preferred_minor integer, description text not null default '', channel_type text, epg_source text, last_used datetime);
create table if not exists privitiaSuiteSet (suite_id integer, channel_id integer, enabled_flag boolean not null default 1);
create table if not exists privitiaServiceDigital (parent_id integer, service_id integer, transport_id integer, orig_network_id integer, satellite_source_id integer, spectral_inversion integer, provider text, symbol_rate integer, signal_polarization tinyint, fec smallint, modulation smallint, roll_off integer, pilot integer, last_used datetime);
create table if not exists privitiaServiceAnalogue (id integer, parent_id smallint, broadcast_source smallint, video_format smallint, tuner_format integer, use_blaster integer, audio_input smallint, last_used datetime);
create table if not exists privitiaServicePids (parent_id integer, pid integer, stream_type integer);
create table if not exists privitiaBoardChannels (board_id integer, channel_id integer);
create table if not exists privitiaScheduledRecording (ID integer primary key autoincrement, CHANNEL integer, RECORDING_NAME text, STATUS integer, REASON text, PRE_PADDING integer, POST_PADDING integer, START_TIME datetime, END_TIME datetime, CONVERSION text, RECURRENCE_PARENT_ID integer, QUALITY integer, AT_COMPLETION integer, CACHED_DETAILS text);
create table if not exists privitiaServiceEvents (id integer primary key autoincrement, channel_id integer, tsid integer, onid integer, sid integer, event_id integer, start_time datetime, end_time datetime, title text not null on conflict replace default '', description text not null on conflict replace default '', rank integer default 0, gnid text not null on conflict replace default '', group_id text not null on conflict replace default '', genre1 text not null on conflict replace default '', genre2 text not null on conflict replace default '', subtitle text not null on conflict replace default '', artwork_url text not null on conflict replace default '', season integer default 0, episode integer default 0);
create table if not exists privitiaEpgUpdates (start_time datetime, end_time datetime);
create table if not exists privitiaRatingRegion (rating_region integer, rating_region_name text, version integer);
create table if not exists privitiaRatingDimension (rating_region integer, rating_dimension integer, dimension_name text, graduated_scale integer);
create table if not exists privitiaRatingDimensionValues (rating_region integer, rating_dimension integer, rating_dimension_value integer, abbrev_rating_value text, rating_value text);
-- Kept by the code but named by no given SQL: tuner boards and their sources, LNBs, suites, recurring recordings.
create table if not exists privitiaBoards (id integer primary key autoincrement, friendly_name text, description text, model_no integer, serial_no integer, present boolean not null default 1, wizard_shown boolean not null default 0);
create table if not exists privitiaBoardSources (board_id integer, device_source_id integer, source_type text);
create table if not exists privitiaLNBs (id integer primary key autoincrement, board_id integer, device_source_id integer, position integer, satellite_name text, friendly_name text, low_osc integer, high_osc integer, lnb_switch integer, enabled boolean);
create table if not exists privitiaSuites (id integer primary key autoincrement, name text);
insert into privitiaSuites (id, name) select 1, 'All Channels' where not exists (select * from privitiaSuites where id = 1);
create table if not exists privitiaRecurringRecordings (id integer primary key autoincrement, channel integer, name text, recurrence_type integer, day_mask integer, start_time datetime, end_time datetime, recurring_start_date datetime, recurring_end_date datetime);
