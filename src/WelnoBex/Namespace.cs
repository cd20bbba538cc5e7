// The tutorial files import this namespace and take nothing from it.
namespace WelnoBex { }
