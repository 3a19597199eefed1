// Stand-in for the Electron desktop host, used to run and test the launcher on a machine without
// Electron. It renders nothing. Like the real host (ElectronNET.Host/main.js of ElectronNET 13.5.1) it
// opens the socket.io 2 server that ElectronNET.API connects to, starts the launcher
// (`dotnet Launcher.dll /electronPort=P /electronWebPort=W`) and answers the socket events the API
// emits. "Loading" a URL in a window is an HTTP GET with the host's cookie jar, following redirects (and meta refresh).
// Every event is printed as one JSON line on stdout (diagnostics go to stderr) and kept; a person's
// actions come in on a JSON control port (127.0.0.1): GET /windows, GET /events[?after=seq],
// POST /ipc, /navigate, /close, /tray, /open-dialog.
// Environment: ELECTRON_PORT (8000), ELECTRON_WEB_PORT (8001), ELECTRON_CONTROL_PORT (8002),
// LAUNCHER_DLL, LAUNCHER_CWD, ELECTRON_LOAD_DELAY_MS (100). Own argv: `--switch[=value]...` are
// the host's switches (HasSwitch); anything after them (or after `--`) is passed to the launcher.
'use strict';
const http = require('http');
const path = require('path');
const fs = require('fs');
const { spawn } = require('child_process');

const SOCKET_PORT = Number(process.env.ELECTRON_PORT || 8000);
const WEB_PORT = Number(process.env.ELECTRON_WEB_PORT || 8001);
const CONTROL_PORT = Number(process.env.ELECTRON_CONTROL_PORT || 8002);
const LOAD_DELAY_MS = Number(process.env.ELECTRON_LOAD_DELAY_MS || 100);
const LAUNCHER_DLL = path.resolve(process.env.LAUNCHER_DLL ||
  path.join(__dirname, '../../src/Launcher/bin/Debug/net10.0/Launcher.dll'));
const LAUNCHER_CWD = process.env.LAUNCHER_CWD || path.join(__dirname, '../../src/Launcher');
const GUID = /^[0-9a-f]{8}-[0-9a-f]{4}-[0-9a-f]{4}-[0-9a-f]{4}-[0-9a-f]{12}$/i;

// ---- the host's own command line: leading --switch[=value] are Chromium-style switches, the rest
// (from the first non-switch, or after a lone "--") goes to the launcher's arguments.
const switches = Object.create(null);
const launcherArgs = [];
{
  const argv = process.argv.slice(2);
  let i = 0;
  for (; i < argv.length && /^--?[^-]/.test(argv[i]); i++) {
    const m = /^--?([^=]+)(?:=(.*))?$/.exec(argv[i]);
    switches[m[1].toLowerCase()] = m[2] === undefined ? '' : m[2];
  }
  if (argv[i] === '--') i++;
  launcherArgs.push(...argv.slice(i));
}

function log(...args) { console.error('[electron-host]', ...args); }

// ---- events: one JSON line each on stdout, all kept for GET /events
const events = [];
function record(type, fields) {
  const ev = Object.assign({ seq: events.length + 1, type }, fields);
  events.push(ev);
  process.stdout.write(JSON.stringify(ev) + '\n');
  return ev;
}

// ---- the socket to ElectronNET.API (the latest connection)
let sock = null;
function emit(name, ...args) {
  if (sock) sock.emit(name, ...args);
}

// ---- cookie jar (one session, shared by every window)
let jar = [];
function domainMatch(host, c) {
  return c.hostOnly ? host === c.domain : host === c.domain || host.endsWith('.' + c.domain);
}
function storeCookies(url, setCookies) {
  for (const line of setCookies) {
    const [pair, ...attrs] = line.split(';');
    const eq = pair.indexOf('=');
    if (eq < 0) continue;
    const c = { name: pair.slice(0, eq).trim(), value: pair.slice(eq + 1).trim(), domain: url.hostname,
      hostOnly: true, path: url.pathname.replace(/\/[^/]*$/, '') || '/', secure: false, httpOnly: false,
      expires: null };
    let maxAge = null;
    for (const a of attrs) {
      const k = a.split('=')[0].trim().toLowerCase();
      const v = a.slice(a.indexOf('=') + 1).trim();
      if (k === 'domain' && a.includes('=') && v) { c.domain = v.replace(/^\./, '').toLowerCase(); c.hostOnly = false; }
      else if (k === 'path' && v.startsWith('/')) c.path = v;
      else if (k === 'expires' && !isNaN(Date.parse(v))) c.expires = Date.parse(v);
      else if (k === 'max-age' && !isNaN(Number(v))) maxAge = Number(v);
      else if (k === 'secure') c.secure = true;
      else if (k === 'httponly') c.httpOnly = true;
    }
    if (maxAge !== null) c.expires = Date.now() + maxAge * 1000;
    if (!c.hostOnly && !domainMatch(url.hostname, c)) continue;
    jar = jar.filter(x => !(x.name === c.name && x.domain === c.domain && x.path === c.path));
    if (c.expires === null || c.expires > Date.now()) jar.push(c);
  }
}
function cookiesFor(url) {
  const now = Date.now();
  jar = jar.filter(c => c.expires === null || c.expires > now);
  return jar.filter(c => domainMatch(url.hostname, c) && (!c.secure || url.protocol === 'https:') &&
    (url.pathname === c.path || url.pathname.startsWith(c.path.endsWith('/') ? c.path : c.path + '/')));
}
function electronCookie(c) {
  return { name: c.name, value: c.value, domain: (c.hostOnly ? '' : '.') + c.domain, hostOnly: c.hostOnly,
    path: c.path, secure: c.secure, httpOnly: c.httpOnly, session: c.expires === null,
    expirationDate: c.expires === null ? undefined : c.expires / 1000 };
}

// GET url with the jar, following redirects and meta refresh; returns { url, status } of the last response.
async function httpGet(startUrl, onRefresh) {
  let url = new URL(startUrl);
  for (let hops = 0; hops < 20; hops++) {
    if (url.protocol !== 'http:' && url.protocol !== 'https:') throw new Error('unsupported URL scheme: ' + url.href);
    const cookie = cookiesFor(url).map(c => c.name + '=' + c.value).join('; ');
    const headers = { 'user-agent': 'Mozilla/5.0 electron-host-stand-in Electron/13.5.1', accept: 'text/html,*/*' };
    if (cookie) headers.cookie = cookie;
    const res = await fetch(url, { redirect: 'manual', headers });
    storeCookies(url, res.headers.getSetCookie());
    const body = await res.text();
    const location = res.headers.get('location');
    if (res.status >= 300 && res.status < 400 && location) { url = new URL(location, url); continue; }
    // A page's <meta http-equiv="refresh" content="0; url=..."> is followed like a redirect.
    const refresh = /<meta[^>]+http-equiv=["']?refresh["']?[^>]*content=["']?\s*\d+\s*;\s*url=([^"'>]+)/i.exec(body);
    if (refresh) { onRefresh(url.href, res.status); url = new URL(refresh[1].trim(), url); continue; }
    return { url: url.href, status: res.status };
  }
  throw new Error('too many redirects');
}

// ---- windows
const windows = new Map(); // id -> window state
let nextWindowId = 1;
const openWindows = () => [...windows.values()].filter(w => !w.closed);
function windowOf(ref) { // a window id, or ElectronNET's serialized BrowserWindow {id, ...}
  return windows.get(Number(ref && typeof ref === 'object' ? ref.id : ref));
}
function fire(win, name, ...args) { // BrowserWindow/WebContents events that .NET registered for
  if (win.listeners.has(name)) emit((name.startsWith('webContents-') ? name : 'browserWindow-' + name) + win.id, ...args);
}

// Load a URL into a window: GET it, then (after LOAD_DELAY_MS, the "render" time, so the .NET side has
// registered its listeners for a new window) commit the final URL and fire ready-to-show and
// did-finish-load. A failed GET fires neither. A newer load in the same window supersedes an
// unfinished one.
async function load(win, url) {
  const seq = ++win.loadSeq;
  let result, error;
  try {
    result = url === 'about:blank' ? { url, status: 200 } : await httpGet(new URL(url, win.url || undefined).href,
      (page, status) => record('loaded', { window: win.id, url: page, status }));
  } catch (e) {
    error = String(e.cause ? e.cause.message || e.cause : e.message);
  }
  await new Promise(r => setTimeout(r, LOAD_DELAY_MS));
  if (seq !== win.loadSeq || win.closed) return { superseded: true };
  if (error) {
    win.url = url;
    record('loaded', { window: win.id, url, error });
    return { error };
  }
  win.url = result.url;
  record('loaded', { window: win.id, url: result.url, status: result.status });
  // Electron 13 emits ready-to-show at each page's first non-empty layout, shown or not; with no
  // listener yet, ElectronNET.Host toggles the window in a list and replays it when one registers.
  if (win.listeners.has('ready-to-show')) fire(win, 'ready-to-show');
  else win.readyPending = !win.readyPending;
  // A load that finished before the launcher registered did-finish-load for a new window is
  // delivered when it registers, as if the page had taken that long (the real host would drop it).
  if (win.listeners.has('webContents-didFinishLoad')) fire(win, 'webContents-didFinishLoad');
  else win.finishPending = true;
  return result;
}

function createWindow(options, loadUrl) {
  const win = { id: nextWindowId++, url: '', shown: options.show !== false, closed: false, parent: null,
    title: options.title || '', listeners: new Set(), readyPending: false, finishPending: false, loadSeq: 0 };
  windows.set(win.id, win);
  record('window-created', { window: win.id, url: loadUrl, shown: win.shown, options });
  if (loadUrl) load(win, loadUrl);
  fireApp('browser-window-created');
  fireApp('web-contents-created');
  emit('BrowserWindowCreated', win.id);
}

function showWindow(win, shown) {
  if (win.closed) return;
  record(shown ? 'shown' : 'hidden', { window: win.id });
  if (win.shown !== shown) fire(win, shown ? 'show' : 'hide');
  win.shown = shown;
}

function focusWindow(win) {
  if (win.closed) return;
  record('focused', { window: win.id });
  fire(win, 'focus');
  fireApp('browser-window-focus');
}

// Close as Electron does: 'close' (not for destroy), children go first (closed without asking),
// then 'closed', the id list ElectronNET keeps, and window-all-closed (which quits by default).
function closeWindow(win, how) {
  if (win.closed) return;
  if (how === 'close') fire(win, 'close');
  win.closing = true;
  for (const child of openWindows()) if (child.parent === win.id && !child.closing) closeWindow(child, 'destroy');
  win.closed = true;
  win.shown = false;
  win.loadSeq++;
  record('closed', { window: win.id, how });
  fire(win, 'closed');
  emit('BrowserWindowClosed', openWindows().map(w => w.id));
  if (openWindows().length === 0 && !quitting) {
    if (quitOnAllClosed) quit('window-all-closed');
    else fireApp('window-all-closed');
  }
}

// ---- app lifetime
const appListeners = Object.create(null); // event name -> ids registered with register-app-<name>-event
let quitOnAllClosed = true;
let quitting = false;
function fireApp(name) {
  for (const id of appListeners[name] || []) emit('app-' + name + id);
}

// app.quit(): before-quit (ElectronNET prevents it and hands it to .NET, which calls Exit when done),
// else close every window, then will-quit (same), else exit.
function quit(how) {
  record('quit', { how });
  quitting = true;
  if ((appListeners['before-quit'] || []).length) return fireApp('before-quit');
  for (const w of openWindows()) closeWindow(w, 'close');
  if ((appListeners['will-quit'] || []).length) return fireApp('will-quit');
  exit(0);
}

let launcher = null;
let exitCode = null; // set once the host decides to exit
function exit(code) {
  exitCode = code;
  if (!launcher || launcher.exitCode !== null || launcher.signalCode) process.exit(code);
  launcher.kill();
  setTimeout(() => { launcher.kill('SIGKILL'); process.exit(code); }, 5000).unref();
}

// ---- tray
let tray = null; // { image, items }
const trayListeners = Object.create(null);
function flattenMenu(items) {
  return (items || []).flatMap(i => [i, ...flattenMenu(i.submenu)]);
}

// ---- IPC main listeners, as Electron's ipcMain keeps them: one entry per registration
const ipcListeners = Object.create(null); // channel -> ['on' | 'once' | 'sync', ...]
function addIpc(kind) {
  return channel => (ipcListeners[channel] = ipcListeners[channel] || []).push(kind);
}

let openDialogAnswers = [];

// ---- socket event handlers: name -> (...args)
const handlers = {
  // WindowManager / BrowserWindow
  createBrowserWindow: (options, loadUrl) => createWindow(options || {}, loadUrl),
  browserWindowShow: id => showWindow(windowOf(id), true),
  browserWindowShowInactive: id => showWindow(windowOf(id), true),
  browserWindowHide: id => showWindow(windowOf(id), false),
  browserWindowFocus: id => focusWindow(windowOf(id)),
  browserWindowClose: id => closeWindow(windowOf(id), 'close'),
  browserWindowDestroy: id => closeWindow(windowOf(id), 'destroy'),
  browserWindowLoadURL: (id, url) => load(windowOf(id), url),
  browserWindowReload: id => load(windowOf(id), windowOf(id).url),
  browserWindowSetParentWindow: (id, parent) => { windowOf(id).parent = windowOf(parent) ? windowOf(parent).id : null; },
  browserWindowSetTitle: (id, title) => { windowOf(id).title = title; },
  browserWindowSetMenu: () => {},
  browserWindowRemoveMenu: () => {},
  browserWindowSetMenuBarVisibility: () => {},
  browserWindowIsDestroyed: id => emit('browserWindow-isDestroyed-completed', windowOf(id).closed),
  browserWindowIsVisible: id => emit('browserWindow-isVisible-completed', windowOf(id).shown),
  browserWindowGetTitle: id => emit('browserWindow-getTitle-completed', windowOf(id).title),
  browserWindowGetParentWindow: id => emit('browserWindow-getParentWindow-completed', windowOf(id).parent),
  browserWindowGetChildWindows: id =>
    emit('browserWindow-getChildWindows-completed', openWindows().filter(w => w.parent === windowOf(id).id).map(w => w.id)),
  // WebContents / Session / Cookies
  'webContents-getUrl': id => emit('webContents-getUrl' + id, windowOf(id).url),
  'webContents-loadURL': async (id, url) => {
    const r = await load(windowOf(id), url);
    if (r.error || r.superseded) emit('webContents-loadURL-error' + id, r.error || 'ERR_ABORTED');
    else emit('webContents-loadURL-complete' + id);
  },
  'webContents-session-clearCache': (id, guid) => {
    record('clear-cache', { window: Number(id) });
    emit('webContents-session-clearCache-completed' + guid);
  },
  'webContents-session-clearStorageData': (id, guid) => {
    record('clear-storage', { window: Number(id) });
    jar = [];
    emit('webContents-session-clearStorageData-completed' + guid);
  },
  'webContents-session-cookies-get': (id, filter, guid) => {
    const f = filter || {};
    const list = (f.url ? cookiesFor(new URL(f.url)) : jar).filter(c => (!f.name || c.name === f.name) &&
      (!f.domain || domainMatch(f.domain.replace(/^\./, ''), c)));
    emit('webContents-session-cookies-get-completed' + guid, list.map(electronCookie));
  },
  'webContents-session-cookies-set': (id, d, guid) => {
    const attrs = [d.domain && 'Domain=' + d.domain, 'Path=' + (d.path || '/'), d.secure && 'Secure',
      d.expirationDate && 'Max-Age=' + Math.round(d.expirationDate - Date.now() / 1000)];
    storeCookies(new URL(d.url), [[d.name + '=' + (d.value || ''), ...attrs.filter(Boolean)].join('; ')]);
    emit('webContents-session-cookies-set-completed' + guid);
  },
  'webContents-session-cookies-remove': (id, url, name, guid) => {
    const u = new URL(url);
    jar = jar.filter(c => !(c.name === name && domainMatch(u.hostname, c)));
    emit('webContents-session-cookies-remove-completed' + guid);
  },
  'webContents-session-cookies-flushStore': (id, guid) => emit('webContents-session-cookies-flushStore-completed' + guid),
  // IpcMain
  registerIpcMainChannel: addIpc('on'),
  registerOnceIpcMainChannel: addIpc('once'),
  registerSyncIpcMainChannel: addIpc('sync'),
  removeAllListenersIpcMainChannel: channel => { delete ipcListeners[channel]; },
  sendToIpcRenderer: (win, channel, ...args) => record('ipc', { window: windowOf(win) ? windowOf(win).id : win && win.id, channel, args }),
  // App / CommandLine
  appQuit: () => quit('quit'),
  appExit: (code = 0) => { record('quit', { how: 'exit', code }); quitting = true; exit(code); },
  'quit-app-window-all-closed-event': value => { quitOnAllClosed = value; },
  appCommandLineHasSwitch: name => emit('appCommandLineHasSwitchCompleted', String(name).toLowerCase() in switches),
  appCommandLineGetSwitchValue: name => emit('appCommandLineGetSwitchValueCompleted', switches[String(name).toLowerCase()] || ''),
  appCommandLineAppendSwitch: (name, value) => { switches[String(name).toLowerCase()] = value || ''; },
  appGetName: () => emit('appGetNameCompleted', 'Launcher'),
  appGetVersion: () => emit('appGetVersionCompleted', '1.0.0'),
  appGetLocale: () => emit('appGetLocaleCompleted', 'en-US'),
  appGetAppPath: () => emit('appGetAppPathCompleted', __dirname),
  appGetPath: () => emit('appGetPathCompleted', require('os').tmpdir()),
  appRequestSingleInstanceLock: () => emit('appRequestSingleInstanceLockCompleted', true),
  appHasSingleInstanceLock: () => emit('appHasSingleInstanceLockCompleted', true),
  // Dialog / Shell / Notification
  showOpenDialog: (win, options, guid) => {
    const paths = openDialogAnswers.shift() || [];
    record('open-dialog', { window: windowOf(win) ? windowOf(win).id : null, options, paths });
    emit('showOpenDialogComplete' + guid, paths);
  },
  showSaveDialog: (win, options, guid) => emit('showSaveDialogComplete' + guid, ''),
  showMessageBox: (...args) => emit('showMessageBoxComplete' + args[args.length - 1], [0, false]),
  'shell-openExternal': url => {
    record('open-external', { url });
    emit('shell-openExternalCompleted', '');
  },
  createNotification: options => {
    record('notification', { options });
    if (options && options.showID) emit('NotificationEventShow', options.showID);
  },
  notificationIsSupported: () => emit('notificationIsSupportedComplete', true),
  // Tray
  'create-tray': (image, menuItems) => {
    tray = { image, items: menuItems || [] };
    record('tray', { action: 'show', image, labels: flattenMenu(tray.items).map(i => i.label).filter(Boolean) });
  },
  'tray-destroy': () => { tray = null; record('tray', { action: 'destroy' }); },
  'tray-isDestroyed': () => emit('tray-isDestroyedCompleted', !tray),
};

// Events without a handler above: registrations of listeners by pattern, ElectronHostHook calls,
// and the rest (recorded under their own name; those ElectronNET awaits get a harmless answer).
function other(name, args) {
  const last = args[args.length - 1];
  let m;
  if ((m = /^register-browserWindow-(.+)$/.exec(name))) {
    const win = windowOf(args[0]);
    if (!win) return;
    win.listeners.add(m[1]);
    if (m[1] === 'ready-to-show' && win.readyPending) { win.readyPending = false; fire(win, 'ready-to-show'); }
  } else if ((m = /^register-webContents-(.+)$/.exec(name))) {
    const win = windowOf(args[0]);
    if (!win) return;
    win.listeners.add('webContents-' + m[1]);
    if (m[1] === 'didFinishLoad' && win.finishPending) { win.finishPending = false; fire(win, 'webContents-didFinishLoad'); }
  } else if ((m = /^register-app-(.+)-event$/.exec(name))) {
    (appListeners[m[1]] = appListeners[m[1]] || []).push(args[0]);
  } else if ((m = /^register-tray-(.+)$/.exec(name))) {
    trayListeners[m[1]] = args[0];
  } else if (GUID.test(String(last)) && !/^(webContents-|show[A-Z])/.test(name)) {
    // HostHook.Call / CallAsync(name, ...arguments): emitted as (...arguments, guid), as the API's
    // Newtonsoft JArray flattens the arguments array into the packet
    record('host-hook', { name, args: args.slice(0, -1) });
    if (name === 'all_clear_cookie') jar = [];
    emit(name + 'Complete' + last, true);
  } else {
    record(name, { args });
    if ((m = /^browserWindow(Is|Has|Get)(.+)$/.exec(name))) {
      emit('browserWindow-' + m[1].toLowerCase() + m[2] + '-completed', m[1] === 'Get' ? null : false);
    } else if (name.startsWith('webContents-session-') && GUID.test(String(last))) {
      emit(name + '-completed' + last);
    } else if (/^app[A-Z]/.test(name)) {
      emit(name + 'Completed', false);
    } else if (/^shell-(showItemInFolder|openPath|writeShortcutLink|readShortcutLink)$/.test(name)) {
      emit(name + 'Completed', name === 'shell-openPath' ? '' : false);
    } else if (name === 'shell-trashItem') {
      emit('shell-trashItem-completed', false);
    }
  }
}

// ---- control port: a person's actions, JSON in and out
function readJson(req) {
  return new Promise((resolve, reject) => {
    let body = '';
    req.on('data', d => { body += d; });
    req.on('end', () => { try { resolve(body ? JSON.parse(body) : {}); } catch (e) { reject(e); } });
  });
}
const windowView = w => ({ id: w.id, url: w.url, shown: w.shown, closed: w.closed });

const control = {
  'GET /windows': () => [...windows.values()].map(windowView),
  'GET /events': (body, query) => events.filter(e => e.seq > Number(query.get('after') || 0)),
  'POST /ipc': body => {
    const win = liveWindow(body.window);
    const kinds = ipcListeners[body.channel] || [];
    ipcListeners[body.channel] = kinds.filter(k => k !== 'once');
    // ElectronNET.Host forwards only the first renderer argument: emit(channel, [event.preventDefault(), args])
    const first = Array.isArray(body.args) ? body.args[0] : body.args;
    for (let i = 0; i < kinds.length; i++) emit(body.channel, [null, first === undefined ? null : first]);
    return { window: win.id, channel: body.channel, listeners: kinds.length };
  },
  'POST /navigate': async body => {
    const win = liveWindow(body.window);
    const r = await load(win, body.url);
    return Object.assign(windowView(win), { status: r.status, error: r.error, superseded: r.superseded });
  },
  'POST /close': body => {
    const win = liveWindow(body.window);
    closeWindow(win, 'close');
    return windowView(win);
  },
  'POST /tray': body => {
    if (!tray) throw httpError(404, 'no tray');
    if (body.label === undefined) { // a click on the icon itself
      if (trayListeners.click !== undefined) emit('tray-click-event' + trayListeners.click, [{}, { x: 0, y: 0, width: 0, height: 0 }]);
      return { clicked: 'icon' };
    }
    const item = flattenMenu(tray.items).find(i => i.label === body.label);
    if (!item) throw httpError(404, 'no tray menu item labelled ' + JSON.stringify(body.label));
    if (item.id) emit('trayMenuItemClicked', item.id);
    return { clicked: body.label, id: item.id || null };
  },
  'POST /open-dialog': body => {
    openDialogAnswers.push(Array.isArray(body.paths) ? body.paths.map(String) : []);
    return { queued: openDialogAnswers.length };
  },
};
function httpError(status, message) { return Object.assign(new Error(message), { status }); }
function liveWindow(id) {
  const win = windows.get(Number(id));
  if (!win || win.closed) throw httpError(404, 'no open window ' + id);
  if (!sock) throw httpError(503, 'the launcher is not connected');
  return win;
}

const controlServer = http.createServer(async (req, res) => {
  const url = new URL(req.url, 'http://127.0.0.1');
  const route = Object.hasOwn(control, req.method + ' ' + url.pathname) && control[req.method + ' ' + url.pathname];
  let status = 200, result;
  try {
    if (!route) throw httpError(404, 'unknown ' + req.method + ' ' + url.pathname);
    result = await route(req.method === 'POST' ? await readJson(req) : {}, url.searchParams);
  } catch (e) {
    status = e.status || 400;
    result = { error: e.message };
  }
  res.writeHead(status, { 'content-type': 'application/json' });
  res.end(JSON.stringify(result));
});

// ---- start: control port, then the socket server, then the launcher (as ElectronNET.Host does)
function fail(what) { return e => { log(what + ':', e.message); process.exit(1); }; }
controlServer.on('error', fail('control port ' + CONTROL_PORT));
controlServer.listen(CONTROL_PORT, '127.0.0.1', () => {
  const server = http.createServer();
  const io = require('socket.io')();
  io.attach(server);
  server.on('error', fail('socket port ' + SOCKET_PORT));
  server.listen(SOCKET_PORT, 'localhost', startLauncher);
  io.on('connection', socket => {
    log('ElectronNET.API connected', socket.id);
    sock = socket;
    socket.use((packet, next) => {
      const [name, ...args] = packet;
      try {
        if (Object.hasOwn(handlers, name)) {
          const r = handlers[name](...args);
          if (r && r.catch) r.catch(e => log('error in', name + ':', e.message));
        } else other(name, args);
      } catch (e) {
        log('error in', name + ':', e.message); // e.g. a call on a window id the host doesn't know
      }
    });
    socket.on('disconnect', reason => {
      log('ElectronNET.API disconnected:', reason);
      if (sock === socket) sock = null;
    });
  });
});

function startLauncher() {
  const cwd = fs.existsSync(LAUNCHER_CWD) ? LAUNCHER_CWD : path.dirname(LAUNCHER_DLL);
  const args = [LAUNCHER_DLL, '/electronPort=' + SOCKET_PORT, '/electronWebPort=' + WEB_PORT, ...launcherArgs];
  log('socket on localhost:' + SOCKET_PORT + ', control on 127.0.0.1:' + CONTROL_PORT + '; starting dotnet ' + args.join(' ') + ' in ' + cwd);
  launcher = spawn('dotnet', args, { cwd, stdio: ['ignore', 'pipe', 'pipe'] });
  launcher.stdout.pipe(process.stderr);
  launcher.stderr.pipe(process.stderr);
  launcher.on('error', fail('cannot start dotnet'));
  launcher.on('exit', (code, signal) => {
    log('launcher exited', signal || code);
    process.exit(exitCode !== null ? exitCode : code === null ? 1 : code);
  });
}
for (const sig of ['SIGINT', 'SIGTERM']) process.on(sig, () => exit(0));
