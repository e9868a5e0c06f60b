-- The oikdb schema: the tables and the function that the code's SQL names, with the columns it
-- reads and writes. Applied by db/setup.sh; every statement may run again on an existing database.
-- The objects live in schema oik (the code looks tables up there, see DbService.SqlTableExists);
-- the database's search_path puts oik first, so the code's unqualified names find them. Dates typed
-- as text read day first (the app monitor's sample queries write '20/04/2028 12:00').

CREATE SCHEMA IF NOT EXISTS oik;
SET search_path = oik, public;
DO $$ BEGIN
    EXECUTE format('ALTER DATABASE %I SET search_path = oik, public', current_database());
    EXECUTE format('ALTER DATABASE %I SET datestyle = ''ISO, DMY''', current_database());
END $$;

-- Server time as the code reads it (the TM server's clock in the real system; here the database's).
CREATE OR REPLACE FUNCTION oik_systemtime() RETURNS timestamp
    LANGUAGE sql STABLE AS 'SELECT localtimestamp';

-- Users, profiles, settings, named items, variables
CREATE TABLE IF NOT EXISTS oik_user (
    userid integer PRIMARY KEY,
    autoinfo text,
    xmlcontent xml,
    json1 text,
    json2 text
);
CREATE TABLE IF NOT EXISTS oik_uiprofile (
    id integer PRIMARY KEY,
    userid integer,
    name text,
    isdefault boolean NOT NULL DEFAULT false,
    xml1 xml
);
CREATE TABLE IF NOT EXISTS oik_itembynumid (
    id integer PRIMARY KEY,
    contenttype smallint,
    txt1 text,
    json1 text,
    bin1 bytea
);
CREATE TABLE IF NOT EXISTS oik_itembyguid_withname (
    id uuid PRIMARY KEY,
    contenttype smallint,
    name text,
    locked boolean NOT NULL DEFAULT false,
    xmlcontent xml,
    ownerid integer,
    orderix integer,
    json1 json
);
-- The user's pages (bookmarks of workspaces); each user orders the public pages of others for himself
CREATE TABLE IF NOT EXISTS oik_page (
    id uuid PRIMARY KEY,
    name text,
    ownerid integer,
    orderix integer,
    ispublic boolean NOT NULL DEFAULT false,
    contentinfo text,
    xmlcontent xml
);
CREATE TABLE IF NOT EXISTS oik_page_order (
    userid integer,
    page_id uuid,
    orderix integer,
    PRIMARY KEY (userid, page_id)
);
-- The user's saved UI settings (grid layouts), by a string id
CREATE TABLE IF NOT EXISTS oik_uiitem (
    ownerid integer,
    id text,
    xml1 xml,
    PRIMARY KEY (ownerid, id)
);
CREATE TABLE IF NOT EXISTS oik_vars (
    id integer PRIMARY KEY,
    timestamp1 timestamp,
    integer1 integer
);
CREATE TABLE IF NOT EXISTS oik_doc_customization (
    userid integer,
    factoryid varchar,
    overlays xml,
    customxml xml,
    PRIMARY KEY (userid, factoryid)
);
CREATE TABLE IF NOT EXISTS oik_tmtag_list (
    id uuid PRIMARY KEY,
    name text,
    ownerid integer,
    ispublic boolean NOT NULL DEFAULT false,
    tags json
);

-- TM mirror tables (channels, RTUs, current statuses, alerts, events)
CREATE TABLE IF NOT EXISTS oik_chn (
    ch integer PRIMARY KEY,
    name text
);
CREATE TABLE IF NOT EXISTS oik_rtu (
    ch integer,
    rtu integer,
    name text,
    PRIMARY KEY (ch, rtu)
);
CREATE TABLE IF NOT EXISTS oik_cur_ts (
    tma integer PRIMARY KEY,
    tma_str text,
    name text,
    update_time timestamp
);
CREATE TABLE IF NOT EXISTS oik_retro (
    tma integer,
    update_time timestamp
);
CREATE TABLE IF NOT EXISTS oik_alerts (
    alert_id bytea PRIMARY KEY,
    importance smallint,
    active boolean NOT NULL DEFAULT false,
    unack boolean NOT NULL DEFAULT false,
    on_time timestamp,
    off_time timestamp,
    type_name text,
    name text,
    tm_type smallint,
    tma integer,
    class_id integer,
    value_text text,
    cur_time timestamp,
    cur_value double precision
);
CREATE TABLE IF NOT EXISTS oik_event_log (
    elix bytea PRIMARY KEY,
    update_time timestamp
);
CREATE TABLE IF NOT EXISTS oik_event_log_elix (
    elix bytea PRIMARY KEY,
    update_time timestamp,
    rec_type integer,
    rec_type_name text,
    rec_state integer,
    cmd_result integer,
    rec_state_text text,
    fix_time timestamp,
    rec_text text,
    user_name text,
    ts_add_flags integer,
    flags integer,
    v_s2 integer,
    name text,
    tma_str text,
    class_id integer,
    group_id integer,
    v_code integer,
    v_val double precision,
    alarm_id integer,
    alarm_active boolean
);
CREATE TABLE IF NOT EXISTS oik_event_log_tags (
    id uuid PRIMARY KEY,
    name text,
    order_ix integer
);
CREATE TABLE IF NOT EXISTS oik_event_log_notes (
    elix bytea PRIMARY KEY,
    note_comment text,
    note_time timestamp,
    note_tag_id uuid
);

-- User-action log
CREATE TABLE IF NOT EXISTS oik_user_actions_log (
    id uuid PRIMARY KEY,
    time timestamp,
    action integer,
    category integer,
    state text,
    importance integer,
    text text,
    user_name text,
    tma bigint,
    extra_id uuid,
    extra_int integer,
    extra_text text,
    ack_user text,
    ack_time timestamp
);
CREATE TABLE IF NOT EXISTS oik_user_actions_log_notes (
    id uuid PRIMARY KEY,
    note_comment text,
    note_time timestamp,
    note_tag_id uuid
);

-- Documents: the common row and one table per document type (same id)
CREATE TABLE IF NOT EXISTS oik_doc (
    id uuid PRIMARY KEY,
    doc_type integer,
    name text,
    user_id integer,
    group_id integer
);
CREATE TABLE IF NOT EXISTS oik_doc_tags (
    doc_id uuid,
    tag text
);
CREATE TABLE IF NOT EXISTS oik_doc_scheme (
    id uuid PRIMARY KEY,
    scheme_id integer,
    content bytea,
    content_xsde xml,
    content_json json,
    extra_info json,
    original_filename text
);
-- The legacy scheme store the documents catalogue and manager convert schemes from: each scheme's
-- XSDE text and catalogue; catalogues with negative ids are sub-catalogues documenting a scheme
CREATE TABLE IF NOT EXISTS rbase_scheme (
    scheme_id integer PRIMARY KEY,
    name text,
    cat_id integer,
    xsde text
);
CREATE TABLE IF NOT EXISTS rbase_catalog (
    cat_id integer PRIMARY KEY,
    name text,
    parent_cat_id integer,
    documented_scheme_name text
);
CREATE TABLE IF NOT EXISTS oik_doc_report (
    id uuid PRIMARY KEY,
    content bytea,
    original_filename text,
    report_id integer,
    specialty integer
);
CREATE TABLE IF NOT EXISTS oik_doc_cim_scheme      (id uuid PRIMARY KEY, content bytea, original_filename text);
CREATE TABLE IF NOT EXISTS oik_doc_svg             (id uuid PRIMARY KEY, content bytea, original_filename text);
CREATE TABLE IF NOT EXISTS oik_doc_pdf             (id uuid PRIMARY KEY, content bytea, original_filename text);
CREATE TABLE IF NOT EXISTS oik_doc_excel_dashboard (id uuid PRIMARY KEY, content bytea, original_filename text);
CREATE TABLE IF NOT EXISTS oik_doc_web_dashboard   (id uuid PRIMARY KEY, content bytea, original_filename text);
CREATE TABLE IF NOT EXISTS oik_doc_word_dashboard  (id uuid PRIMARY KEY, content bytea, original_filename text);
CREATE TABLE IF NOT EXISTS oik_doc_switch_form     (id uuid PRIMARY KEY, content bytea, original_filename text);
CREATE TABLE IF NOT EXISTS oik_doc_default_content (
    doc_type integer PRIMARY KEY,
    content bytea
);
CREATE TABLE IF NOT EXISTS oik_doc_calc_scripts (
    id uuid PRIMARY KEY,
    script text,
    is_enabled boolean NOT NULL DEFAULT false
);
CREATE TABLE IF NOT EXISTS oik_doctag (
    id uuid PRIMARY KEY,
    name text,
    istop boolean NOT NULL DEFAULT false
);
CREATE TABLE IF NOT EXISTS oik_doctag_doc (
    tag_id uuid,
    doc_id uuid,
    PRIMARY KEY (tag_id, doc_id)
);
CREATE TABLE IF NOT EXISTS oik_switch_form_log (
    id uuid PRIMARY KEY,
    doc_id uuid,
    doc_name text,
    start_time timestamp,
    end_time timestamp,
    operator text,
    inspector text
);
CREATE TABLE IF NOT EXISTS oik_switch_form_log_steps (
    form_id uuid,
    time timestamp,
    message text,
    action_message text
);

-- Schemes: bindings, widgets, colours, tech objects, breaker switching
CREATE TABLE IF NOT EXISTS oik_sch_bindings (
    id uuid NOT NULL DEFAULT gen_random_uuid(),
    binding_type integer,
    tob_scheme integer,
    tob_type integer,
    tob_object integer,
    tma integer,
    tma_type integer,
    name text,
    value text,
    parent_scheme integer,
    parent_type integer,
    parent_object integer,
    order_ix integer
);
CREATE TABLE IF NOT EXISTS oik_sch_widgets (
    sch_scope integer,
    sch_id varchar,
    xmlwidgets xml,
    PRIMARY KEY (sch_scope, sch_id)
);
CREATE TABLE IF NOT EXISTS oik_sch_customizations (
    id integer PRIMARY KEY,
    customization_id integer,
    value text,
    voltage_level text,
    color text
);
CREATE TABLE IF NOT EXISTS oik_tob_scheme (
    scheme_id integer PRIMARY KEY,
    name text,
    need_update_tob boolean NOT NULL DEFAULT false,
    tob_timestamp timestamp
);
CREATE TABLE IF NOT EXISTS oik_tob (
    id uuid PRIMARY KEY,
    tob_scheme integer,
    tob_type integer,
    tob_object integer,
    subtype integer,
    name text,
    voltage_level text,
    bay_name text,
    bus_name text,
    nodes integer[]
);
CREATE TABLE IF NOT EXISTS oik_breaker_switches (
    tob_scheme integer,
    tob_type integer,
    tob_object integer,
    switching_current_percent real,
    time timestamp
);

-- Placards and portable grounds
CREATE TABLE IF NOT EXISTS oik_placards_types (
    id integer PRIMARY KEY,
    name text,
    action integer,
    icon bytea,
    priority integer
);
CREATE TABLE IF NOT EXISTS oik_placards_active (
    id uuid PRIMARY KEY,
    type_id integer,
    created_time timestamp,
    operator text,
    index integer,
    comment text,
    tob_scheme integer,
    tob_type integer,
    tob_object integer,
    scale real,
    position integer,
    offset_x integer,
    offset_y integer,
    equipment_name text
);
CREATE TABLE IF NOT EXISTS oik_placards_permitted_grounds (
    equipment_id uuid,
    tob_scheme integer,
    tob_type integer,
    tob_object integer,
    tma_status integer,
    position integer,
    scale real,
    offset_x integer,
    offset_y integer
);

-- IEC 61850 structure of the schemes (the scheme module's editors 113 and 114): substations (ids unique
-- across schemes) with their voltage levels and bays, the logical node (LN) instance each scheme element
-- is bound to (named LN class + number, e.g. XCBR1, unique in the database), the LN class an element
-- type takes, the data attributes (DO/DA) of each LN class, and the telemetry address bound to a data
-- attribute of an LN instance. Removing a substation, level, bay or LN instance removes what it holds.
CREATE TABLE IF NOT EXISTS oik_iec61850_substation (
    id text PRIMARY KEY,
    scheme integer NOT NULL
);
CREATE TABLE IF NOT EXISTS oik_iec61850_voltage (
    substation_id text NOT NULL REFERENCES oik_iec61850_substation ON DELETE CASCADE,
    id text NOT NULL,
    PRIMARY KEY (substation_id, id)
);
CREATE TABLE IF NOT EXISTS oik_iec61850_bay (
    substation_id text NOT NULL,
    voltage_id text NOT NULL,
    id text NOT NULL,
    PRIMARY KEY (substation_id, voltage_id, id),
    FOREIGN KEY (substation_id, voltage_id) REFERENCES oik_iec61850_voltage ON DELETE CASCADE
);
CREATE TABLE IF NOT EXISTS oik_iec61850_ln_tob (
    tob_type integer NOT NULL,
    tob_subtype integer NOT NULL,
    ln_name text NOT NULL,
    PRIMARY KEY (tob_type, tob_subtype)
);
-- An element of an LN class the substation holds (YPTR) has no voltage level or bay
CREATE TABLE IF NOT EXISTS oik_iec61850_sch_ln (
    scheme integer NOT NULL,
    type integer NOT NULL,
    object integer NOT NULL,
    substation_id text NOT NULL REFERENCES oik_iec61850_substation ON DELETE CASCADE,
    voltage_id text,
    bay_id text,
    ln_instance text NOT NULL UNIQUE,
    PRIMARY KEY (scheme, type, object),
    FOREIGN KEY (substation_id, voltage_id, bay_id) REFERENCES oik_iec61850_bay ON DELETE CASCADE
);
CREATE TABLE IF NOT EXISTS oik_iec61850_ln_da (
    ln text NOT NULL,
    "do" text NOT NULL,
    do_caption text,
    da text NOT NULL,
    da_caption text,
    PRIMARY KEY (ln, "do", da)
);
CREATE TABLE IF NOT EXISTS oik_iec61850_ln_da_tma (
    ln text NOT NULL REFERENCES oik_iec61850_sch_ln (ln_instance) ON DELETE CASCADE,
    "do" text NOT NULL,
    da text NOT NULL,
    tma integer NOT NULL,
    tm_type integer NOT NULL,
    PRIMARY KEY (ln, "do", da)
);

-- Planned (forecast) charts
CREATE TABLE IF NOT EXISTS oik_plan_charts (
    id uuid PRIMARY KEY,
    object_name text,
    plan_tma integer,
    fact_tma integer,
    plan_step integer,
    fault_margin_upper real,
    fault_margin_lower real,
    nominal real
);

-- Maps: the current map (v2) with its placemarks, and the legacy maps
CREATE TABLE IF NOT EXISTS oik_map_v2 (
    center_latitude double precision,
    center_longitude double precision,
    zoom integer
);
CREATE TABLE IF NOT EXISTS oik_map_v2_placemarks (
    id uuid PRIMARY KEY,
    feature json
);
CREATE TABLE IF NOT EXISTS oik_map (
    mapid integer PRIMARY KEY,
    centerlatitude double precision,
    centerlongitude double precision,
    zoom integer,
    zoommin integer,
    zoommax integer,
    sourceid integer
);
CREATE TABLE IF NOT EXISTS oik_map_item (
    id uuid PRIMARY KEY,
    mapid integer,
    entitytype integer,
    xml1 xml,
    xml2 xml,
    latitude double precision,
    longitude double precision,
    zoommin double precision,
    zoommax double precision,
    zindex integer,
    title text,
    extracontent text
);
CREATE TABLE IF NOT EXISTS oik_mapsource (
    sourceid integer PRIMARY KEY,
    tile_urlformat text
);

-- Operative journal
CREATE TABLE IF NOT EXISTS oik_operj_templates (
    id uuid PRIMARY KEY,
    name text,
    template_text text,
    is_active boolean NOT NULL DEFAULT true,
    color text,
    binding_kind integer
);
CREATE TABLE IF NOT EXISTS oik_operj_parameters (
    id uuid PRIMARY KEY,
    code text,
    description text,
    data_type integer,
    default_value jsonb,
    is_active boolean NOT NULL DEFAULT true
);
CREATE TABLE IF NOT EXISTS oik_operj_parameter_enums (
    id uuid PRIMARY KEY,
    parameter_id uuid,
    code text,
    label text,
    order_ix integer
);
CREATE TABLE IF NOT EXISTS oik_operj_records (
    id uuid PRIMARY KEY,
    template_id uuid,
    created_time timestamp,
    event_time timestamp,
    completed_time timestamp,
    operator text,
    equipment_id uuid,
    substation_id uuid,
    final_text text,
    parameters_values jsonb,
    status integer NOT NULL DEFAULT 0,
    superseded_by_id uuid
);
CREATE TABLE IF NOT EXISTS oik_operj_record_comments (
    id uuid PRIMARY KEY,
    record_id uuid,
    comment_text text,
    operator text,
    created_at timestamp
);
CREATE TABLE IF NOT EXISTS oik_operj_tags (
    id uuid PRIMARY KEY,
    name text,
    order_ix integer,
    is_active boolean NOT NULL DEFAULT true
);
CREATE TABLE IF NOT EXISTS oik_operj_audit (
    id uuid PRIMARY KEY,
    action text,
    entity_type text,
    entity_id uuid,
    operator text,
    created_at timestamp,
    change_before jsonb,
    change_after jsonb,
    comment text
);

-- CIM model as the scheme editor and the topology service keep it (oik_cim_*)
CREATE TABLE IF NOT EXISTS oik_cim_class (
    id integer PRIMARY KEY,
    name text,
    category integer,
    modus_type integer,
    is_switch boolean NOT NULL DEFAULT false
);
CREATE TABLE IF NOT EXISTS oik_cim_basevoltage (
    id uuid PRIMARY KEY,
    name text,
    modus_key text,
    voltage_in_volts integer
);
CREATE TABLE IF NOT EXISTS oik_cim_substation (
    id uuid PRIMARY KEY,
    name text,
    scheme_id integer,
    model_need_update boolean NOT NULL DEFAULT false
);
CREATE TABLE IF NOT EXISTS oik_cim_equipment (
    id uuid PRIMARY KEY,
    name text,
    category integer,
    class_id integer,
    scheme_id integer,
    scheme_item_type integer,
    scheme_item_subtype integer,
    scheme_item_id integer,
    substation_id uuid,
    container_id uuid,
    basevoltage_id uuid,
    voltage_in_volts integer,
    tmlink text,
    terminals uuid[],
    aux_terminal_id uuid
);
CREATE TABLE IF NOT EXISTS oik_cim_terminal (
    id uuid PRIMARY KEY,
    equipment_id uuid,
    sequence_number integer,
    basevoltage_id uuid,
    cn_id uuid,
    aux_equipments uuid[]
);
CREATE TABLE IF NOT EXISTS oik_cim_cn (
    id uuid PRIMARY KEY,
    container_id uuid,
    terminals uuid[]
);
CREATE TABLE IF NOT EXISTS oik_cim_topology (
    id uuid PRIMARY KEY,
    status integer
);
CREATE TABLE IF NOT EXISTS oik_me_style (
    style_key text PRIMARY KEY,
    xml1 text
);
CREATE TABLE IF NOT EXISTS oik_me_libitem (
    id uuid PRIMARY KEY,
    json1 text
);
CREATE TABLE IF NOT EXISTS gen1_scheme (
    id uuid PRIMARY KEY,
    name text,
    diagram_data text
);

-- CIM model as the CIM browser (006) reads it (cim_*)
CREATE TABLE IF NOT EXISTS cim_class (
    id integer PRIMARY KEY,
    name text,
    category smallint
);
CREATE TABLE IF NOT EXISTS cim_resource (
    id uuid PRIMARY KEY,
    class_id integer,
    name text
);
CREATE TABLE IF NOT EXISTS cim_substation (
    id uuid PRIMARY KEY
);
CREATE TABLE IF NOT EXISTS cim_voltagelevel (
    id uuid PRIMARY KEY,
    substation_id uuid,
    basevoltage_id uuid,
    voltage_in_volts integer
);
CREATE TABLE IF NOT EXISTS cim_bay (
    id uuid PRIMARY KEY,
    substation_id uuid,
    voltagelevel_id uuid
);
CREATE TABLE IF NOT EXISTS cim_equipment (
    id uuid PRIMARY KEY,
    class_id integer,
    category smallint,
    name text,
    container_id uuid,
    substation_id uuid,
    voltagelevel_id uuid,
    bay_id uuid,
    basevoltage_id uuid,
    voltage_in_volts integer,
    aux_terminal_id uuid,
    terminals uuid[]
);
CREATE TABLE IF NOT EXISTS cim_terminal (
    id uuid PRIMARY KEY,
    equipment_id uuid,
    sequence_number integer,
    cn_id uuid,
    transformer_end uuid,
    aux_equipments uuid[]
);
CREATE TABLE IF NOT EXISTS cim_cn (
    id uuid PRIMARY KEY,
    container_id uuid,
    terminals uuid[]
);
CREATE TABLE IF NOT EXISTS cim_basevoltage_edit (
    id uuid PRIMARY KEY,
    voltage_in_volts integer
);
CREATE TABLE IF NOT EXISTS cim_transformer_end (
    id uuid PRIMARY KEY,
    transformer_id uuid,
    terminal_id uuid,
    basevoltage_id uuid
);
CREATE TABLE IF NOT EXISTS cim_equipment_tm (
    equipment_id uuid,
    tm_role integer,
    tma integer
);
