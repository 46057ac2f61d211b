-- Лог запросов СМЭВ (SMEVLogDAO).
CREATE TABLE IF NOT EXISTS smev_log (
    id serial PRIMARY KEY,
    date_query timestamp NOT NULL,
    type text NOT NULL,
    url text NOT NULL
);
