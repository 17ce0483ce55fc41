-- 在容灾服务自身的数据库中执行：创建系统配置表
CREATE TABLE IF NOT EXISTS t_sys_system (
    id serial PRIMARY KEY,
    client varchar(50) NOT NULL UNIQUE,
    name varchar(100),
    connstr varchar(500) NOT NULL
);
