/*
 * Names the three ways the process can be hosted: console, form or web.
 */
namespace g
{
    enum app_run_type_enum
    {
        console,
        form,
        web,
    }
}
