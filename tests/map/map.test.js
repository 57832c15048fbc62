// Drives the map page in headless Chromium as WebView2 opens it (a file:// URL), calling its
// functions with the argument shapes that nmeagen.WebUI sends.
const { test, before, after } = require('node:test');
const assert = require('node:assert');
const path = require('node:path');
const { pathToFileURL } = require('node:url');
const { chromium } = require('playwright-core');

const page_url = pathToFileURL(path.join(__dirname, '../../src/map/openlayers643_nmeagen.html')).href;
const ol = path.join(__dirname, 'node_modules/ol');
let browser, page;

before(async () => {
  browser = await chromium.launch({
    executablePath: '/usr/bin/chromium',
    args: ['--no-sandbox', '--disable-gpu', '--disable-background-networking', '--disable-component-update', '--no-first-run']
  });
  page = await browser.newPage();
  // The OpenLayers release links go to npm's full build; tiles and every other outside request are aborted.
  await page.route(/^https?:/, route => {
    const url = route.request().url();
    if (url.endsWith('/en/v6.4.3/build/ol.js')) return route.fulfill({ path: path.join(ol, 'dist/ol.js') });
    if (url.endsWith('/en/v6.4.3/css/ol.css')) return route.fulfill({ path: path.join(ol, 'ol.css') });
    return route.abort();
  });
  await page.goto(page_url);
});

after(() => browser?.close());

const route = [{ lat: 37.5, lon: 127.0 }, { lat: 37.501, lon: 127.002 }, { lat: 37.499, lon: 127.004 }];
const routeFeatures = () => page.evaluate('routeSource.getFeatures().length');

test('a route is drawn, read back in order and cleared', async () => {
  await page.evaluate(`setCoords(${JSON.stringify(route)})`);
  assert.deepStrictEqual(await page.evaluate('getCoords()'), route);
  assert.strictEqual(await routeFeatures(), 1 + route.length);

  await page.evaluate(`setCoords(${JSON.stringify(route.slice(0, 2))})`);
  assert.strictEqual(await routeFeatures(), 3);

  await page.evaluate('clearCoords()');
  assert.deepStrictEqual(await page.evaluate('getCoords()'), []);
  assert.strictEqual(await routeFeatures(), 0);
});

test('speeds are stored per segment id, 0 when unset, and all removed', async () => {
  await page.evaluate('addSpeed(1, 35.5)');
  await page.evaluate('addSpeed(2, 50)');
  assert.strictEqual(await page.evaluate('readSpeed(1)'), 35.5);
  assert.strictEqual(await page.evaluate('readSpeed(3)'), 0);

  await page.evaluate('removeAllSpeed()');
  assert.strictEqual(await page.evaluate('readSpeed(2)'), 0);
});

test('lanes are drawn, replaced by map id and lane index, and cleared', async () => {
  const lanes = () => page.evaluate('laneSource.getFeatures().map(f => f.getId()).sort()');
  await page.evaluate(`setMAP("100", "0", "1", "1", ${JSON.stringify(route)}, "null", "null")`);
  await page.evaluate(`setMAP("100", "1", "2", "1", ${JSON.stringify(route.slice(1))}, "null", "null")`);
  await page.evaluate(`setMAP("100", "0", "1", "1", ${JSON.stringify(route.slice(0, 2))}, "null", "null")`);
  assert.deepStrictEqual(await lanes(), ['100/0', '100/1']);
  assert.strictEqual(await page.evaluate('laneSource.getFeatureById("100/0").getGeometry().getCoordinates().length'), 2);

  await page.evaluate('clearAllMAP()');
  assert.deepStrictEqual(await lanes(), []);
});

test('the view is centred on the given point', async () => {
  await page.evaluate('setCenter(35.1, 129.04)');
  const [lon, lat] = await page.evaluate('ol.proj.toLonLat(map.getView().getCenter())');
  assert.ok(Math.abs(lat - 35.1) < 1e-9 && Math.abs(lon - 129.04) < 1e-9);
});
