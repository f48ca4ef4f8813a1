/*
 * Stand-in for the native sensor driver library se-sensors-lib (imported by
 * 001_Assets/src/GarvoTro/GarvoTroApi.cs). Devices are not rebuilt here: the library keeps a driver
 * context and its settings, and reports no sensor of any device type. The calls and status codes are
 * the ones GarvoTroApi declares (GarvoTroStatus values below are its positions).
 */
#include <stdint.h>
#include <stddef.h>

#if defined(_WIN32)
#define SE_EXPORT __declspec(dllexport)
#define SE_CALL __stdcall
#else
#define SE_EXPORT __attribute__((visibility("default")))
#define SE_CALL
#endif

enum
{
    SE_OK = 0,
    SE_INVALID_CONTEXT = 6,
    SE_SENSOR_INDEX_OUT_OF_BOUNDS = 16,
    SE_SENSOR_NOT_FOUND = 17,
    SE_SENSOR_INVALID_HANDLE = 32
};

#define DEVICE_TYPES 4 /* Ftdi, Serial, Hid, Ble */

typedef void *notify_proc;

struct se_context
{
    int initialized;
    uint32_t autodetection_delay[DEVICE_TYPES];
    notify_proc arrival[DEVICE_TYPES];
    notify_proc removal[DEVICE_TYPES];
    notify_proc candidate[DEVICE_TYPES];
    notify_proc not_a_sensor[DEVICE_TYPES];
};

static struct se_context context;

static int valid_context(void *ctx)
{
    return ctx == &context && context.initialized;
}

static int valid_type(int32_t device_type)
{
    return device_type >= 0 && device_type < DEVICE_TYPES;
}

SE_EXPORT int32_t SE_CALL seInitU(void **ctx, const uint16_t *config)
{
    (void)config;
    context.initialized = 1;
    *ctx = &context;
    return SE_OK;
}

SE_EXPORT int32_t SE_CALL seDoneU(void *ctx)
{
    if (!valid_context(ctx))
        return SE_INVALID_CONTEXT;
    context.initialized = 0;
    return SE_OK;
}

SE_EXPORT int32_t SE_CALL seSetConfigFileNameU(const uint16_t *file_name)
{
    (void)file_name;
    return SE_OK;
}

/* No device of any type is attached. */
SE_EXPORT int32_t SE_CALL seCreateSensorListU(void *ctx, int32_t device_type, void *dummy, int32_t *device_count)
{
    (void)dummy;
    if (!valid_context(ctx) || !valid_type(device_type))
        return SE_INVALID_CONTEXT;
    *device_count = 0;
    return SE_OK;
}

SE_EXPORT int32_t SE_CALL seGetSensorCountU(void *ctx, int32_t device_type, int32_t *device_count)
{
    return seCreateSensorListU(ctx, device_type, NULL, device_count);
}

SE_EXPORT int32_t SE_CALL seCleanSensorListU(void *ctx, int32_t device_type)
{
    if (!valid_context(ctx) || !valid_type(device_type))
        return SE_INVALID_CONTEXT;
    return SE_OK;
}

/* With an empty list every index is out of bounds. */
SE_EXPORT int32_t SE_CALL seGetSensorInfoU(void *ctx, int32_t device_type, int32_t sensor_index, void *sensor_data)
{
    (void)device_type; (void)sensor_index; (void)sensor_data;
    if (!valid_context(ctx))
        return SE_INVALID_CONTEXT;
    return SE_SENSOR_INDEX_OUT_OF_BOUNDS;
}

SE_EXPORT int32_t SE_CALL seOpenSensorU(void *ctx, int32_t device_type, int32_t sensor_index, void *sensor_data, void **sensor_handle)
{
    (void)device_type; (void)sensor_index; (void)sensor_data;
    if (!valid_context(ctx))
        return SE_INVALID_CONTEXT;
    *sensor_handle = NULL;
    return SE_SENSOR_NOT_FOUND;
}

SE_EXPORT int32_t SE_CALL seGetSensorHandleU(void *ctx, int32_t device_type, int32_t sensor_index, void **sensor_handle)
{
    (void)device_type; (void)sensor_index;
    if (!valid_context(ctx))
        return SE_INVALID_CONTEXT;
    *sensor_handle = NULL;
    return SE_SENSOR_NOT_FOUND;
}

/* No sensor was ever opened, so no handle is valid. */
static int32_t no_sensor(void *ctx)
{
    if (!valid_context(ctx))
        return SE_INVALID_CONTEXT;
    return SE_SENSOR_INVALID_HANDLE;
}

SE_EXPORT int32_t SE_CALL seStartSensorU(void *ctx, void *sensor_handle) { (void)sensor_handle; return no_sensor(ctx); }
SE_EXPORT int32_t SE_CALL seStopSensorU(void *ctx, void *sensor_handle) { (void)sensor_handle; return no_sensor(ctx); }
SE_EXPORT int32_t SE_CALL seCloseSensorU(void *ctx, void *sensor_handle) { (void)sensor_handle; return no_sensor(ctx); }
SE_EXPORT int32_t SE_CALL seSimulateSensorErrorU(void *ctx, void *sensor_handle) { (void)sensor_handle; return no_sensor(ctx); }

SE_EXPORT int32_t SE_CALL seGetDataU(void *ctx, void *sensor_handle, uint16_t sub_channel, float *data, uint32_t *data_size)
{
    (void)sensor_handle; (void)sub_channel; (void)data;
    *data_size = 0;
    return no_sensor(ctx);
}

SE_EXPORT int32_t SE_CALL seGetCalculatedDataU(void *ctx, void *sensor_handle, uint16_t sub_channel, void *data, uint32_t *data_size)
{
    (void)sensor_handle; (void)sub_channel; (void)data;
    *data_size = 0;
    return no_sensor(ctx);
}

SE_EXPORT int32_t SE_CALL seGetSensorParamsU(void *ctx, void *sensor_handle, uint16_t *data, uint32_t *size)
{
    (void)sensor_handle; (void)data;
    *size = 0;
    return no_sensor(ctx);
}

SE_EXPORT int32_t SE_CALL seSetSensorParamsU(void *ctx, void *sensor_handle, const uint16_t *data, uint32_t size)
{
    (void)sensor_handle; (void)data; (void)size;
    return no_sensor(ctx);
}

SE_EXPORT int32_t SE_CALL seSetAutodetectionDelayU(void *ctx, int32_t device_type, uint32_t delay)
{
    if (!valid_context(ctx) || !valid_type(device_type))
        return SE_INVALID_CONTEXT;
    context.autodetection_delay[device_type] = delay;
    return SE_OK;
}

SE_EXPORT int32_t SE_CALL seGetAutodetectionDelayU(void *ctx, int32_t device_type, uint32_t *delay)
{
    if (!valid_context(ctx) || !valid_type(device_type))
        return SE_INVALID_CONTEXT;
    *delay = context.autodetection_delay[device_type];
    return SE_OK;
}

/* The procs are kept as the driver would keep them; with no device they are never called. */
SE_EXPORT int32_t SE_CALL seSetNotifyProcs(void *ctx, int32_t device_type, notify_proc arrival, notify_proc removal_open, notify_proc candidate_arrival, notify_proc not_a_sensor)
{
    if (!valid_context(ctx) || !valid_type(device_type))
        return SE_INVALID_CONTEXT;
    context.arrival[device_type] = arrival;
    context.removal[device_type] = removal_open;
    context.candidate[device_type] = candidate_arrival;
    context.not_a_sensor[device_type] = not_a_sensor;
    return SE_OK;
}
