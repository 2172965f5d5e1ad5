-- Template database (the embedded "data" resource): built with `sqlite3 <out> < data.sql`.
-- Newest schema, i.e. what getOldVersion leaves an old database at. No version row: InitData stamps it.

create table "settings"
(
    "key"    text primary key not null,
    "value"  text,
    "remark" text
);
insert into settings (key, value, remark) values ('show_novice', '1', '显示首页引导');

create table "clerks"
(
    "id"              integer primary key autoincrement,
    "uid"             integer,
    "name"            text,
    "role"            integer,
    "status"          integer,
    "privilege"       text,
    "phone"           text,
    "email"           text,
    "gender"          text,
    "avatar"          text,
    "employee_number" text,
    "password"        text
);

create table "storeinfo"
(
    "id"                integer primary key autoincrement,
    "guid"              text,
    "name"              text,
    "addr"              text,
    "industry"          text,
    "contacter"         text,
    "tel"               text,
    "phone"             text,
    "qq"                text,
    "wechat"            text,
    "createtime"        timestamp          default (datetime('now', 'localtime')),
    "revisetime"        timestamp          default '2000-01-01 00:00:00',
    "is_deleted"        integer            default 0,
    "is_synced"         integer   not null default 0,
    "fingerprint"       text      not null default '',
    "discount_settings" text
);

create table "goods"
(
    "id"            integer primary key autoincrement,
    "name"          text      not null,
    "pinyin"        text      default '',
    "code"          text      default '',
    "supplier_id"   integer   default 0,
    "unit_id"       integer   default 0,
    "type_id"       integer   default 0,
    "pur_price"     real      default 0.0,
    "sale_price"    real      default 0.0,
    "vip_price"     real      default 0.0,
    "cur_stock"     real      default 0.0,
    "init_stock"    real      default 0.0,
    "init_price"    real      default 0.0,
    "init_amt"      real      default 0.0,
    "min_stock"     real      default 0.0,
    "max_stock"     real      default 0.0,
    "has_image"     integer   default 0,
    "createtime"    timestamp default (datetime('now', 'localtime')),
    "revisetime"    timestamp default '2000-01-01 00:00:00',
    "is_deleted"    integer   default 0,
    "is_synced"     integer   default 0,
    "fingerprint"   text      not null default '',
    "first_letters" text      default '',
    "packing"       text      default ''
);
create index if not exists idx$goods$fingerprint on goods(fingerprint);
insert into goods (name, pinyin, code, createtime, revisetime, is_deleted, is_synced, fingerprint, first_letters)
values ('直接收款', '直接收款', '', '2000-01-01 00:00:00.000', '2000-01-01 00:00:00.000', 0, 1, '129c4137b9813f773fee7516563eab82', 'zjsk');

create table "accounts"
(
    "id"          integer primary key autoincrement,
    "name"        text      not null,
    "in_out"      integer,
    "createtime"  timestamp default (datetime('now', 'localtime')),
    "fingerprint" text      not null default ''
);
insert into accounts (name, in_out, createtime, fingerprint) values ('会员卡', 6, '2000-01-01 00:00:00', '920a797d51c97d1ffa1f5a0c492196a9');
insert into accounts (name, in_out, createtime, fingerprint) values ('微信(扫码付)', 7, '2000-01-01 00:00:00', 'd95816089e08b0829ce6cea87d1872d0');
insert into accounts (name, in_out, createtime, fingerprint) values ('支付宝(扫码付)', 8, '2000-01-01 00:00:00', '2697a5e3a8661048075bc86f8374e2a8');

create table "types"
(
    "id"     integer primary key autoincrement,
    "sortno" integer
);

create table "sales"
(
    "id"          integer primary key autoincrement,
    "fingerprint" text not null default '',
    "vipid"       integer,
    "vipname"     text,
    "vipmobile"   text
);
create index if not exists idx$sales$fingerprint on sales(fingerprint);

create table "sale_items"
(
    "id"        integer primary key autoincrement,
    "item_disc" real default 1
);

create table "record_bills"
(
    "id"          integer primary key autoincrement,
    "info"        text,
    "createtime"  timestamp default (datetime('now', 'localtime')),
    "revisetime"  timestamp default (datetime('now', 'localtime')),
    "sync_at"     timestamp default '2000-01-01 00:00:00',
    "uid"         integer,
    "is_deleted"  integer not null default 0,
    "is_synced"   integer not null default 0,
    "fingerprint" text    not null default ''
);

create table "suppliers"
(
    "id"        integer primary key autoincrement,
    "remark"    text,
    "create_by" text,
    "revise_by" text
);

create table "images"
(
    "id"  integer primary key autoincrement,
    "url" text default ''
);

create table "inventories"
(
    "id"        integer primary key autoincrement,
    "deal_type" integer not null default 0
);

create table "shifthistories"
(
    "id"              integer primary key autoincrement,
    "uid"             integer,
    "employee_number" text,
    "name"            text,
    "begin_date"      timestamp,
    "end_date"        timestamp,
    "sales_amt"       real,
    "pay_amt"         real,
    "vip_charge"      real,
    "cash_amt"        real,
    "remark"          text,
    "create_by"       text,
    "create_at"       timestamp default (datetime('now', 'localtime')),
    "revise_by"       text,
    "revise_at"       timestamp,
    "is_synced"       integer   not null default 0,
    "fingerprint"     text      not null default ''
);

create table "advertisements"
(
    "id"                  integer primary key autoincrement,
    "template_id"         integer   not null,
    "picture_path_pc"     text      not null,
    "picture_path_mobile" text      not null,
    "comments"            text,
    "start_time"          timestamp not null default (datetime('now', 'localtime')),
    "end_time"            timestamp,
    "is_deleted"          integer   not null default 0,
    "is_synced"           integer   not null default 0,
    "createtime"          timestamp          default (datetime('now', 'localtime')),
    "revisetime"          timestamp          default '2000-01-01 00:00:00',
    "fingerprint"         text      not null default '',
    "is_default"          integer   not null default 0
);
insert into advertisements (template_id, picture_path_pc, picture_path_mobile, fingerprint, is_default)
values (3, 'https://www.retailhub.example/upload/ads/common/ad1.png', 'https://www.retailhub.example/upload/ads/common/ad1.png', '4a2363dc34a9bd544a03aca09fa77fcd', 1);
insert into advertisements (template_id, picture_path_pc, picture_path_mobile, fingerprint, is_default)
values (3, 'https://www.retailhub.example/upload/ads/common/ad2.png', 'https://www.retailhub.example/upload/ads/common/ad2.png', 'f81532c866e91673edaa77762ea450a6', 1);

create table "templates"
(
    "template_id" integer primary key autoincrement,
    "html"        text      not null,
    "is_deleted"  int       default 0 not null,
    "is_synced"   int       default 0 not null,
    "createtime"  timestamp default (datetime('now', 'localtime')),
    "revisetime"  timestamp default '2000-01-01 00:00:00',
    "fingerprint" text      default '' not null,
    "is_default"  integer   not null default 0
);
insert into templates (html, fingerprint, is_default)
values ('<div class=''slide-show''><div class=''slide-img''><img src=''{picture_path}'' /></div><p>{comments}</p></div>', 'fb9944f8cda14b1d335b92753ed466a6', 1);
insert into templates (html, fingerprint, is_default)
values ('<div class=''ad2_container''><img src=''{picture_path}'' style=''width:100%;height:100%;'' /><div class=''ellipse''><div><p>{comments}</p></div></div></div>', 'b39a980c23040523ea9743ef9dcd1fa9', 1);
insert into templates (html, fingerprint, is_default)
values ('<img src=''{picture_path}'' style=''width:100%;height:100%;'' />', '3a3a66bcf009e7a622b4773704599f11', 1);

create table "poster"
(
    "id"          integer primary key autoincrement,
    "img"         text,
    "change_time" integer,
    "orderIndex"  integer,
    "url"         text,
    "is_del"      integer not null default 0,
    "start_date"  timestamp,
    "end_date"    timestamp
);

-- Steps run by UpdateData after getOldVersion: version zero-padded per part ('0001.0010.0000.0000'), sql.
create table "upgradelist"
(
    "version" text not null,
    "sql"     text
);
