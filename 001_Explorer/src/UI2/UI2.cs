// The interface widgets (Slideshow, Marquee) import this namespace; nothing in it is used yet.
namespace UI2 { }
