// The library's service worker. An app's own service-worker.js imports it, so that its scope is the
// app's root; the page names the cache strategies in that file's URL (see melnolia-pwa.js).
(() => {
    const strategyFor = new URL(self.location).searchParams;
    const cacheName = 'melnolia-pwa';

    async function fetchAndStore(request, cache) {
        const response = await fetch(request);
        if (response.ok) {
            await cache.put(request, response.clone());
        }
        return response;
    }

    const strategies = {
        async CacheFirst(request, cache) {
            return (await cache.match(request)) || fetchAndStore(request, cache);
        },

        async NetworkFirst(request, cache) {
            try {
                return await fetchAndStore(request, cache);
            } catch (error) {
                const cached = await cache.match(request);
                if (cached) {
                    return cached;
                }
                throw error;
            }
        },

        async StaleWhileRevalidate(request, cache, event) {
            const network = fetchAndStore(request, cache);
            // The refresh goes on after a cached answer, and failing offline is expected of it.
            event.waitUntil(network.catch(() => {}));
            return (await cache.match(request)) || network;
        }
    };

    self.addEventListener('message', event => {
        if (event.data === 'skipWaiting') {
            self.skipWaiting();
        }
    });

    self.addEventListener('activate', event => {
        // The cache holds the files of the worker before, which an update must not keep serving.
        event.waitUntil(caches.delete(cacheName).then(() => self.clients.claim()));
    });

    self.addEventListener('fetch', event => {
        const request = event.request;
        const url = new URL(request.url);
        if (request.method !== 'GET' || url.origin !== self.location.origin) {
            return;
        }
        const kind = request.mode === 'navigate' ? 'navigation' : url.pathname.startsWith('/api/') ? 'api' : 'asset';
        event.respondWith(caches.open(cacheName).then(cache => strategies[strategyFor.get(kind)](request, cache, event)));
    });
})();
