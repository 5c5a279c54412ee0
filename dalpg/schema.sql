-- GardeTro schema and the plainest seed. last_changed is the concurrency token of a row.
SET client_encoding = 'UTF8';
CREATE TABLE branches (
    branch_id serial PRIMARY KEY,
    branch_guid uuid NOT NULL UNIQUE DEFAULT gen_random_uuid(),
    branch_name text NOT NULL,
    pin_hash bytea NOT NULL UNIQUE,
    var_base text NOT NULL, var_cat text NOT NULL, var_private text NOT NULL, var_token text NOT NULL
);
CREATE TABLE settings (
    id int PRIMARY KEY DEFAULT 1 CHECK (id = 1),
    currency_symbol text NOT NULL,
    branch_id int NOT NULL REFERENCES branches,
    export_folder text NOT NULL
);
CREATE TABLE users (
    user_id serial PRIMARY KEY,
    login_name text NOT NULL UNIQUE,
    first_name text NOT NULL DEFAULT '', last_name text NOT NULL DEFAULT '',
    display_name text NOT NULL DEFAULT '',
    user_type int NOT NULL DEFAULT 3,
    is_active boolean NOT NULL DEFAULT true,
    created_by text, modified_by text,
    password bytea NOT NULL DEFAULT '', hash bytea NOT NULL DEFAULT '',
    last_changed bytea NOT NULL DEFAULT uuid_send(gen_random_uuid())
);
CREATE TABLE role_types (role_type_id int PRIMARY KEY, descript text NOT NULL);
CREATE TABLE roles (
    role_id serial PRIMARY KEY,
    role_name text NOT NULL UNIQUE,
    role_type int NOT NULL REFERENCES role_types,
    role_rank int NOT NULL,
    created_by text,
    last_changed bytea NOT NULL DEFAULT uuid_send(gen_random_uuid())
);
CREATE TABLE user_roles (
    user_id int REFERENCES users ON DELETE CASCADE,
    role_id int REFERENCES roles ON DELETE CASCADE,
    created_by text,
    PRIMARY KEY (user_id, role_id)
);
CREATE TABLE menus (
    menu_id text PRIMARY KEY,
    menu_parent_id text REFERENCES menus,
    menu_title text, link_url text, icon_name text,
    is_submenu boolean NOT NULL DEFAULT false,
    menu_level int NOT NULL DEFAULT 0,
    ord int NOT NULL DEFAULT 0
);
CREATE TABLE role_menus (
    role_id int REFERENCES roles ON DELETE CASCADE,
    menu_id text REFERENCES menus ON DELETE CASCADE,
    created_by text,
    PRIMARY KEY (role_id, menu_id)
);
CREATE TABLE food_images (
    branch_id int,
    food_img_id serial,
    food_img bytea NOT NULL,
    image_name text,
    PRIMARY KEY (branch_id, food_img_id)
);
CREATE TABLE menu_cards (
    menu_card_id serial PRIMARY KEY,
    parent_menu_card_id int REFERENCES menu_cards,
    menu_item_code text NOT NULL,
    menu_card_descript text,
    menu_card_descript_short text NOT NULL,
    price numeric NOT NULL DEFAULT 0, price2 numeric NOT NULL DEFAULT 0,
    is_submenu boolean NOT NULL DEFAULT false,
    level_no int NOT NULL DEFAULT 0,
    is_sold_out boolean NOT NULL DEFAULT false,
    is_special boolean NOT NULL DEFAULT false,
    is_active boolean NOT NULL DEFAULT true,
    ord int NOT NULL DEFAULT 0,
    kitchen_id int NOT NULL DEFAULT 0,
    food_img_branch_id int, food_img_id int,
    created_by text, modified_by text,
    last_changed bytea NOT NULL DEFAULT uuid_send(gen_random_uuid()),
    FOREIGN KEY (food_img_branch_id, food_img_id) REFERENCES food_images
);
CREATE TABLE running_sessions (
    session_no serial PRIMARY KEY,
    user_id int NOT NULL REFERENCES users ON DELETE CASCADE,
    is_active boolean NOT NULL DEFAULT true,
    logged_on timestamp NOT NULL DEFAULT localtimestamp
);

INSERT INTO role_types VALUES (1, 'Administrator'), (2, 'System'), (3, 'Support'), (4, 'User');
INSERT INTO roles (role_name, role_type, role_rank, created_by) VALUES
    ('ADMINISTRATOR', 1, 1, 'setup'), ('SCSSYSTEMUSERS', 2, 2, 'setup'),
    ('SUPPORT', 3, 3, 'setup'), ('Clerk1', 4, 4, 'setup');
-- password = SHA-512 of the UTF-8 password followed by the salt in hash.
INSERT INTO users (login_name, first_name, last_name, display_name, user_type, created_by, hash, password)
SELECT 'admin', 'Admin', 'Istrator', 'Administrator', 1, 'setup', s, sha512(convert_to('Admin#2026', 'UTF8') || s)
FROM (SELECT decode('5a1f0c3e9b7d4a2688e1f6c0d3b5a719', 'hex') AS s) x;
INSERT INTO user_roles SELECT u.user_id, r.role_id, 'setup' FROM users u, roles r
WHERE u.login_name = 'admin' AND r.role_name IN ('ADMINISTRATOR', 'SCSSYSTEMUSERS');
INSERT INTO menus VALUES
    ('HOME', NULL, 'Home', '/', 'home', false, 0, 1),
    ('ADMIN', NULL, 'Administration', NULL, 'settings', false, 0, 2),
    ('ADMIN_USERS', 'ADMIN', 'Users', '/admin/users', 'person', true, 1, 1),
    ('ADMIN_ROLES', 'ADMIN', 'Roles', '/admin/roles', 'group', true, 1, 2);
INSERT INTO role_menus SELECT r.role_id, m.menu_id, 'setup' FROM roles r, menus m
WHERE r.role_name IN ('ADMINISTRATOR', 'SCSSYSTEMUSERS');
INSERT INTO branches (branch_name, pin_hash, var_base, var_cat, var_private, var_token)
VALUES ('Main', sha512(convert_to('1234', 'UTF8')), 'localhost', 'gardetro', 'gardetro', 'gardetro');
INSERT INTO settings (currency_symbol, branch_id, export_folder)
SELECT '€', branch_id, '/tmp/gardetro-export' FROM branches;
