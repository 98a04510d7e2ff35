-- 智慧列车信息查询 数据文件（SQLite）：表结构与示例数据
-- 生成数据文件：sqlite3 '\jalrirex\ejourney.dll' < data/ejourney.sql

CREATE TABLE soft_info (name TEXT PRIMARY KEY, value TEXT NOT NULL);
-- 省、市、区县：pid = 0 为省，其余为上一级的 id
CREATE TABLE train_city (id INTEGER PRIMARY KEY, name TEXT NOT NULL, pinyin TEXT NOT NULL, pid INTEGER NOT NULL);
CREATE TABLE train_station (id INTEGER PRIMARY KEY, name TEXT NOT NULL, pinyin TEXT NOT NULL);
-- type：车次首字母 G C D T K L N 0
CREATE TABLE train_number (id INTEGER PRIMARY KEY, train_number TEXT NOT NULL, name TEXT NOT NULL, type TEXT NOT NULL);
-- type：1 始发，2 经停，3 终到；各席别为到该站为止的累计数
CREATE TABLE train_schedule (id INTEGER PRIMARY KEY, number_id INTEGER NOT NULL, station_id INTEGER NOT NULL,
  sort INTEGER NOT NULL, type INTEGER NOT NULL, arrive_time TEXT NOT NULL, leave_time TEXT NOT NULL, take_time TEXT NOT NULL,
  business INTEGER NOT NULL DEFAULT 0, special INTEGER NOT NULL DEFAULT 0, first INTEGER NOT NULL DEFAULT 0, second INTEGER NOT NULL DEFAULT 0, as_sleeper_up INTEGER NOT NULL DEFAULT 0, as_sleeper_down INTEGER NOT NULL DEFAULT 0, cs_sleeper_up INTEGER NOT NULL DEFAULT 0, cs_sleeper_down INTEGER NOT NULL DEFAULT 0, sleeper_up INTEGER NOT NULL DEFAULT 0, sleeper_middle INTEGER NOT NULL DEFAULT 0, sleeper_down INTEGER NOT NULL DEFAULT 0, soft_seat INTEGER NOT NULL DEFAULT 0, seat INTEGER NOT NULL DEFAULT 0);
-- active_date：yyyyMMdd；type：1 开行，0 停运；同一天以 id 最大者为准
CREATE TABLE train_number_status (id INTEGER PRIMARY KEY, train_number_id INTEGER NOT NULL, active_date INTEGER NOT NULL, type INTEGER NOT NULL);
CREATE TABLE train_agent (id INTEGER PRIMARY KEY, name TEXT NOT NULL, address TEXT NOT NULL, saletime TEXT NOT NULL, window_num INTEGER NOT NULL, areaid INTEGER NOT NULL);

INSERT INTO soft_info VALUES ('DATA_DATE', '20261201');

INSERT INTO train_city VALUES
(1, '北京', 'BJ', 0),
(2, '上海', 'SH', 0),
(3, '江苏', 'JS', 0),
(11, '北京市', 'BJS', 1),
(21, '上海市', 'SHS', 2),
(31, '南京市', 'NJS', 3),
(32, '苏州市', 'SZS', 3),
(111, '东城区', 'DCQ', 11),
(112, '朝阳区', 'CYQ', 11),
(113, '海淀区', 'HDQ', 11),
(211, '黄浦区', 'HPQ', 21),
(212, '浦东新区', 'PDXQ', 21),
(311, '玄武区', 'XWQ', 31),
(312, '鼓楼区', 'GLQ', 31),
(321, '姑苏区', 'GSQ', 32);

INSERT INTO train_station VALUES
(1, '北京南', 'BJN'),
(2, '天津南', 'TJN'),
(3, '济南西', 'JNX'),
(4, '南京南', 'NJN'),
(5, '上海虹桥', 'SHHQ'),
(6, '北京', 'BJ'),
(7, '天津', 'TJ'),
(8, '徐州', 'XZ'),
(9, '南京', 'NJ'),
(10, '苏州', 'SZ'),
(11, '上海', 'SH'),
(12, '哈尔滨', 'HEB'),
(13, '杭州', 'HZ');

INSERT INTO train_number VALUES
(1, 'G1', '北京南-上海虹桥', 'G'),
(2, 'G2', '上海虹桥-北京南', 'G'),
(3, 'D301', '北京南-上海虹桥', 'D'),
(4, 'T109', '北京-杭州', 'T'),
(5, 'K101', '哈尔滨-上海', 'K'),
(6, 'C2001', '北京南-天津南', 'C'),
(7, 'G7011', '南京南-上海虹桥', 'G');

INSERT INTO train_schedule VALUES
(1, 1, 1, 1, 1, '----', '09:00', '00:00', 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0),
(2, 1, 3, 2, 2, '10:32', '10:34', '01:32', 10, 0, 3, 8, 0, 0, 0, 0, 0, 0, 0, 0, 0),
(3, 1, 4, 3, 2, '12:24', '12:26', '03:24', 20, 0, 6, 16, 0, 0, 0, 0, 0, 0, 0, 0, 0),
(4, 1, 5, 4, 3, '13:28', '----', '04:28', 30, 0, 9, 24, 0, 0, 0, 0, 0, 0, 0, 0, 0),
(5, 2, 5, 1, 1, '----', '09:00', '00:00', 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0),
(6, 2, 4, 2, 2, '10:02', '10:04', '01:02', 17, 0, 10, 15, 0, 0, 0, 0, 0, 0, 0, 0, 0),
(7, 2, 3, 3, 2, '11:54', '11:56', '02:54', 34, 0, 20, 30, 0, 0, 0, 0, 0, 0, 0, 0, 0),
(8, 2, 1, 4, 3, '13:28', '----', '04:28', 51, 0, 30, 45, 0, 0, 0, 0, 0, 0, 0, 0, 0),
(9, 3, 1, 1, 1, '----', '19:30', '00:00', 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0),
(10, 3, 2, 2, 2, '20:05', '20:07', '00:35', 0, 0, 17, 5, 0, 0, 0, 0, 0, 0, 0, 0, 0),
(11, 3, 4, 3, 2, '03:40', '03:45', '08:10', 0, 0, 34, 10, 0, 0, 0, 0, 0, 0, 0, 0, 0),
(12, 3, 5, 4, 3, '07:30', '----', '12:00', 0, 0, 51, 15, 0, 0, 0, 0, 0, 0, 0, 0, 0),
(13, 4, 6, 1, 1, '----', '20:05', '00:00', 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0),
(14, 4, 7, 2, 2, '21:35', '21:41', '01:30', 0, 0, 0, 0, 0, 0, 10, 15, 3, 8, 13, 0, 6),
(15, 4, 9, 3, 2, '07:33', '07:41', '11:28', 0, 0, 0, 0, 0, 0, 20, 30, 6, 16, 26, 0, 12),
(16, 4, 11, 4, 2, '11:10', '11:30', '15:05', 0, 0, 0, 0, 0, 0, 30, 45, 9, 24, 39, 0, 18),
(17, 4, 13, 5, 3, '13:05', '----', '17:00', 0, 0, 0, 0, 0, 0, 40, 60, 12, 32, 52, 0, 24),
(18, 5, 12, 1, 1, '----', '06:10', '00:00', 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0),
(19, 5, 6, 2, 2, '17:40', '18:00', '11:30', 0, 0, 0, 0, 0, 0, 0, 0, 10, 15, 3, 8, 13),
(20, 5, 7, 3, 2, '19:45', '19:51', '13:35', 0, 0, 0, 0, 0, 0, 0, 0, 20, 30, 6, 16, 26),
(21, 5, 8, 4, 2, '04:48', '04:58', '22:38', 0, 0, 0, 0, 0, 0, 0, 0, 30, 45, 9, 24, 39),
(22, 5, 9, 5, 2, '08:40', '08:52', '26:30', 0, 0, 0, 0, 0, 0, 0, 0, 40, 60, 12, 32, 52),
(23, 5, 10, 6, 2, '11:20', '11:24', '29:10', 0, 0, 0, 0, 0, 0, 0, 0, 50, 75, 15, 40, 65),
(24, 5, 11, 7, 3, '12:20', '----', '30:10', 0, 0, 0, 0, 0, 0, 0, 0, 60, 90, 18, 48, 78),
(25, 6, 1, 1, 1, '----', '07:00', '00:00', 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0),
(26, 6, 2, 2, 3, '07:33', '----', '00:33', 0, 16, 4, 9, 0, 0, 0, 0, 0, 0, 0, 0, 0),
(27, 7, 4, 1, 1, '----', '08:00', '00:00', 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0),
(28, 7, 10, 2, 2, '09:02', '09:04', '01:02', 0, 0, 11, 16, 0, 0, 0, 0, 0, 0, 0, 0, 0),
(29, 7, 5, 3, 3, '09:40', '----', '01:40', 0, 0, 22, 32, 0, 0, 0, 0, 0, 0, 0, 0, 0);

INSERT INTO train_number_status VALUES
(1, 1, 20301001, 1),
(2, 1, 20301002, 1),
(3, 3, 20301001, 1),
(4, 3, 20301002, 1),
(5, 3, 20301002, 0),
(6, 4, 20301001, 1),
(7, 5, 20301002, 1);

INSERT INTO train_agent VALUES
(1, '东城区东单代售点', '北京市东城区东单北大街120号', '08:00-20:00', 2, 111),
(2, '东城区王府井代售点', '北京市东城区王府井大街88号', '09:00-18:00', 1, 111),
(3, '朝阳区国贸代售点', '北京市朝阳区建国门外大街1号', '08:00-21:00', 3, 112),
(4, '海淀区中关村代售点', '北京市海淀区中关村大街27号', '08:30-19:30', 2, 113),
(5, '黄浦区南京东路代售点', '上海市黄浦区南京东路300号', '08:00-20:00', 2, 211),
(6, '玄武区新街口代售点', '南京市玄武区中山路18号', '08:00-20:00', 1, 311),
(7, '鼓楼区湖南路代售点', '南京市鼓楼区湖南路10号', '09:00-17:00', 1, 312);
