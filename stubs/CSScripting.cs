// Stand-in for the namespace CSScripting of the CS-Script library, which no package registry here serves.
// src/BindProps.cs imports it but uses nothing from it; this empty namespace only lets that using compile.
namespace CSScripting { }
