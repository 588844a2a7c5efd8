/*
 * Stand-in for the two user32 functions that SwitchBoard's users dialogs call, mapped with
 * <dllmap> in SwitchBoard.exe.config: Mono's own user32 answers GetWindowLong with 0.
 * It runs inside the Mono process and asks Windows Forms itself, through Mono's embedding API,
 * about the control behind the window handle:
 *   GetWindowLong(hwnd, GWL_STYLE) gives WS_HSCROLL and WS_VSCROLL for the scroll bars that the
 *     control shows at that moment;
 *   SendMessage(hwnd, WM_VSCROLL, SB_BOTTOM, 0) scrolls a list view to its last row.
 */
#include <stdint.h>
#include <mono/metadata/assembly.h>
#include <mono/metadata/class.h>
#include <mono/metadata/object.h>

#define GWL_STYLE   (-16)
#define WS_HSCROLL  0x00100000
#define WS_VSCROLL  0x00200000
#define WM_VSCROLL  277
#define SB_BOTTOM   7
#define FIELD_STATIC 0x0010

static MonoClass *control_class, *scrollbar_class, *hscroll_class, *vscroll_class, *listview_class;

static MonoClass *forms_class(MonoImage *image, const char *name)
{
	return mono_class_from_name(image, "System.Windows.Forms", name);
}

/* The control whose window the handle is, or NULL. */
static MonoObject *control_from_handle(void *hwnd)
{
	if (control_class == NULL) {
		MonoAssemblyName *name = mono_assembly_name_new("System.Windows.Forms");
		MonoAssembly *assembly = mono_assembly_loaded(name);
		mono_assembly_name_free(name);
		if (assembly == NULL)
			return NULL;
		MonoImage *image = mono_assembly_get_image(assembly);
		scrollbar_class = forms_class(image, "ScrollBar");
		hscroll_class = forms_class(image, "HScrollBar");
		vscroll_class = forms_class(image, "VScrollBar");
		listview_class = forms_class(image, "ListView");
		control_class = forms_class(image, "Control");
	}
	void *args[1] = { &hwnd };
	return mono_runtime_invoke(mono_class_get_method_from_name(control_class, "FromHandle", 1), NULL, args, NULL);
}

static MonoObject *get(MonoObject *o, const char *property)
{
	MonoProperty *p = mono_class_get_property_from_name(mono_object_get_class(o), property);
	return mono_property_get_value(p, o, NULL, NULL);
}

static int is_a(MonoObject *o, MonoClass *klass)
{
	return mono_class_is_subclass_of(mono_object_get_class(o), klass, 0);
}

int32_t GetWindowLong(void *hwnd, int32_t index)
{
	MonoObject *control = control_from_handle(hwnd);
	if (control == NULL || index != GWL_STYLE)
		return 0;
	int32_t style = 0;
	/* every scroll bar the control holds, wherever in its class hierarchy */
	for (MonoClass *klass = mono_object_get_class(control); klass != NULL; klass = mono_class_get_parent(klass)) {
		void *iter = NULL;
		MonoClassField *field;
		while ((field = mono_class_get_fields(klass, &iter)) != NULL) {
			MonoClass *type = mono_class_from_mono_type(mono_field_get_type(field));
			if ((mono_field_get_flags(field) & FIELD_STATIC) || type == NULL || !mono_class_is_subclass_of(type, scrollbar_class, 0))
				continue;
			MonoObject *bar = NULL;
			mono_field_get_value(control, field, &bar);
			if (bar == NULL || !*(MonoBoolean *)mono_object_unbox(get(bar, "Visible")))
				continue;
			if (is_a(bar, hscroll_class))
				style |= WS_HSCROLL;
			else if (is_a(bar, vscroll_class))
				style |= WS_VSCROLL;
		}
	}
	return style;
}

int32_t GetWindowLongW(void *hwnd, int32_t index)
{
	return GetWindowLong(hwnd, index);
}

intptr_t SendMessage(void *hwnd, int32_t msg, intptr_t wparam, intptr_t lparam)
{
	MonoObject *control = control_from_handle(hwnd);
	if (control == NULL || msg != WM_VSCROLL || wparam != SB_BOTTOM || !is_a(control, listview_class))
		return 0;
	MonoObject *items = get(control, "Items");
	int32_t count = *(int32_t *)mono_object_unbox(get(items, "Count"));
	if (count == 0)
		return 0;
	void *args[1] = { &count };
	count--;
	MonoObject *last = mono_runtime_invoke(mono_class_get_method_from_name(mono_object_get_class(items), "get_Item", 1), items, args, NULL);
	mono_runtime_invoke(mono_class_get_method_from_name(mono_object_get_class(last), "EnsureVisible", 0), last, NULL, NULL);
	return 0;
}

intptr_t SendMessageW(void *hwnd, int32_t msg, intptr_t wparam, intptr_t lparam)
{
	return SendMessage(hwnd, msg, wparam, lparam);
}
