// Opens one of the site's message pages in a small window.
function showMsg(url, args, modal) {
	window.open(url + args, 'message', 'width=320,height=120');
}
